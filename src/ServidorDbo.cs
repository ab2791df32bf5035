/*
 * Lists every AD_PDAS row as a Servidor, mapping each column by name in ConvierteReaderAObjeto. It
 * uses the same connection and error-wrapping pattern as the other Dbo classes here.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class ServidorDbo : BaseDbo
    {
        public List<Servidor> ObtenerLista()
        {
            List<Servidor> lista = new List<Servidor>();

            // Because of SELECT *, the mapping depends only on CODIPDAS, DESCSERV, DIRRSERV,
            // SITISERV and ESTASERV being present. Any other columns are read but not mapped.
            string sql = "SELECT * " +
                   "FROM AD_PDAS ";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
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
        /// codigoInterno takes CODIPDAS, the same key that ProcesoServidorDetalleDbo.CrearNuevo
        /// writes back into AD_PSDE from a Servidor.
        /// </summary>
        private Servidor ConvierteReaderAObjeto(IDataReader reader)
        {
            Servidor servidor = new Servidor();
            servidor.codigoInterno = ReaderToInt(reader, "CODIPDAS");
            servidor.Descripcion = ReaderToString(reader, "DESCSERV");
            servidor.Direccion = ReaderToString(reader, "DIRRSERV");
            servidor.Sitio = ReaderToString(reader, "SITISERV");
            servidor.Estado = ReaderToString(reader, "ESTASERV");

            return servidor;
        }
    }
}
