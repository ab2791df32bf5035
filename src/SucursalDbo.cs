/*
 * Lists the GE_SUCU rows of one company as Sucursal objects, opening a connection, reading every
 * row and mapping it by column name.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class SucursalDbo : BaseDbo
    {
        public List<Sucursal> ObtenerLista(int CODIEMPR)
        {
            List<Sucursal> lista = new List<Sucursal>();

            // Filters on the given CODIEMPR and orders by IDENSUCU, so the list comes back sorted
            // by that column. A company code with no rows yields an empty list rather than null.
            string sql = "SELECT * " +
                   "FROM GE_SUCU WHERE CODIEMPR=@CODIEMPR ORDER BY IDENSUCU";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
                    cmd.Parameters.AddWithValue("CODIEMPR", CODIEMPR);
                    SqlDataReader reader = cmd.ExecuteReader();

                    while (reader.Read())
                        lista.Add(ConvierteReaderAObjeto(reader));
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new ApplicationException("No se pudo obtener datos", ex);
            }
            catch (ArgumentException ex)
            {
                throw new ApplicationException("No se pudo obtener datos", ex);
            }
            catch (SqlException ex)
            {
                throw new ApplicationException("No se pudo obtener datos", ex);
            }

            return lista;
        }

        /// <summary>
        /// Reads CODIEMPR and CODISUCU as integers and IDENSUCU and DESCSUCU as strings. Any other
        /// GE_SUCU columns returned by SELECT * are not mapped.
        /// </summary>
        private Sucursal ConvierteReaderAObjeto(IDataReader reader)
        {
            Sucursal sucursal = new Sucursal();
            sucursal.CODIEMPR = ReaderToInt(reader, "CODIEMPR");
            sucursal.CODISUCU = ReaderToInt(reader, "CODISUCU");
            sucursal.IDENSUCU = ReaderToString(reader, "IDENSUCU");
            sucursal.DESCSUCU = ReaderToString(reader, "DESCSUCU");

            return sucursal;
        }
    }
}
