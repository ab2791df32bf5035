using System;
using System.Linq;
using Evveto.FrameWork.Entidad;
using Evveto.Financ.SP.Configuracion.Infraestructura;
using Microsoft.Data.SqlClient;
using Xunit;

// The tests share one database: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evveto.Financ.SP.Configuracion.Pruebas
{
    /// <summary>
    /// Connects Global, as a caller does, to the SQL Server stand-in that stubs/start.sh starts, with
    /// the README's connection values; writes the rows that a test reads.
    /// </summary>
    public abstract class Base
    {
        protected Base()
        {
            Global.BuscaParametrosConexion(Conexion(), null);
        }

        protected static Conexion Conexion(string baseDeDatos = "FINANC", string password = "financ")
        {
            return new Conexion { servidor = "127.0.0.1,14330", baseDeDatos = baseDeDatos, usuario = "financ", password = password };
        }

        /// <summary>
        /// Runs sql with the values as @p0, @p1, ... and returns the first column of the first row.
        /// </summary>
        protected static object Ejecutar(string sql, params object[] valores)
        {
            using (SqlConnection conexion = new SqlConnection(Global.conexionString))
            {
                conexion.Open();
                SqlCommand comando = new SqlCommand(sql, conexion);
                for (int i = 0; i < valores.Length; i++)
                    comando.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                return comando.ExecuteScalar();
            }
        }

        protected static void Insertar(string tabla, params object[][] filas)
        {
            int i = 0;
            string valores = String.Join(", ", filas.Select(fila => "(" + String.Join(", ", fila.Select(_ => "@p" + i++)) + ")"));
            Ejecutar("INSERT INTO " + tabla + " VALUES " + valores, filas.SelectMany(fila => fila).ToArray());
        }
    }
}
