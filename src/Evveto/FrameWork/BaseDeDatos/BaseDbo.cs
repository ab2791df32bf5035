using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Evveto.FrameWork.BaseDeDatos
{
    /// <summary>
    /// Base de todas las Dbo: lectura de columnas y escritura con la conexion que fija Global.
    /// </summary>
    public class BaseDbo
    {
        public static string conexionString;

        /// <summary>
        /// Lee la columna campo como int; DBNull da 0.
        /// </summary>
        protected int ReaderToInt(IDataReader reader, string campo)
        {
            object valor = reader[campo];
            return valor == DBNull.Value ? 0 : Convert.ToInt32(valor);
        }

        /// <summary>
        /// Lee la columna campo como string; DBNull da el string vacio.
        /// </summary>
        protected string ReaderToString(IDataReader reader, string campo)
        {
            object valor = reader[campo];
            return valor == DBNull.Value ? String.Empty : Convert.ToString(valor);
        }

        /// <summary>
        /// Lee la columna campo como bool; DBNull da false y un int 0/1 da false/true.
        /// </summary>
        protected bool ReaderToBoolean(IDataReader reader, string campo)
        {
            object valor = reader[campo];
            return valor == DBNull.Value ? false : Convert.ToBoolean(valor);
        }

        /// <summary>
        /// Ejecuta la sentencia (INSERT o UPDATE) con sus parametros y devuelve las filas afectadas.
        /// </summary>
        protected int CrearNuevo(string sql, List<SqlParameter> parametros)
        {
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(conexionString))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(sql, sqlConnection);
                    sqlCommand.Parameters.AddRange(parametros.ToArray());

                    return sqlCommand.ExecuteNonQuery();
                }
            }
            catch (InvalidOperationException invOpe)
            {
                throw new ApplicationException("No se pudo guardar datos", invOpe);
            }
            catch (ArgumentException argEx)
            {
                throw new ApplicationException("No se pudo guardar datos", argEx);
            }
            catch (SqlException sqLex)
            {
                throw new ApplicationException("No se pudo guardar datos", sqLex);
            }
        }

        /// <summary>
        /// Borra de la tabla las filas que cumplen la condicion; sin condicion vacia la tabla.
        /// </summary>
        protected bool BorrarDeTabla(string tabla, string condicion)
        {
            string query = "DELETE FROM " + tabla + " " + condicion;

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(conexionString))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                    sqlCommand.ExecuteNonQuery();
                }
            }
            catch (InvalidOperationException invOpe)
            {
                throw new ApplicationException("No se pudo borrar datos", invOpe);
            }
            catch (ArgumentException argEx)
            {
                throw new ApplicationException("No se pudo borrar datos", argEx);
            }
            catch (SqlException sqLex)
            {
                throw new ApplicationException("No se pudo borrar datos", sqLex);
            }
            return true;
        }
    }
}
