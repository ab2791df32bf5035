/*
 * Reads and writes AD_PDAF rows, each mapped to an OrigenBaseDeDatos holding a database name,
 * server name, company name, company code and a principal flag. The three read methods share one
 * pattern. Each opens a connection from Global.conexionString, runs a query that selects the same
 * five columns, and passes each row through ConvierteReaderAObjeto. GuardarActualizar first calls
 * ObtenerOrigenPorEmpresa to choose between the private insert and update paths, while Guardar
 * goes straight to the insert. Reads rewrap InvalidOperationException, ArgumentException and
 * SqlException as ApplicationException, and writes go through the inherited BaseDbo helpers.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class OrigenBaseDeDatosDbo : BaseDbo
    {
        public List<OrigenBaseDeDatos> ObtenerOrigen()
        {
            List<OrigenBaseDeDatos> lista = new List<OrigenBaseDeDatos>();

            // There is no WHERE or ORDER BY, so every row comes back in whatever order the server
            // returns it. An empty table yields an empty list, not null.
            string sql = "SELECT NOMBBDAT, NOMBSERV, NOMBEMPR, CODIEMPR, empresaPrincipal FROM AD_PDAF ";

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
                // Only these three exception types are wrapped, each kept as the InnerException
                // under the same message. Any other exception type leaves the method unwrapped.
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

        public OrigenBaseDeDatos ObtenerOrigenPorEmpresa(int empresaCodigo)
        {
            // When no row matches, this blank instance is returned instead of null. Callers detect
            // absence by checking its empresaCodigo, as GuardarActualizar does.
            OrigenBaseDeDatos origenBaseDeDatos = new OrigenBaseDeDatos();

            string sql = "SELECT NOMBBDAT, NOMBSERV, NOMBEMPR, CODIEMPR, empresaPrincipal FROM AD_PDAF " +
                 "WHERE CODIEMPR = @empresaCodigo";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
                    cmd.Parameters.AddWithValue("empresaCodigo", empresaCodigo);
                    SqlDataReader reader = cmd.ExecuteReader();

                    // Only the first matching row is read, so if several rows share the code the
                    // rest are ignored.
                    if (reader.Read())
                        origenBaseDeDatos = ConvierteReaderAObjeto(reader);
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

            return origenBaseDeDatos;
        }

        public OrigenBaseDeDatos ObtenerOrigenPrincipal()
        {
            OrigenBaseDeDatos origenBaseDeDatos = new OrigenBaseDeDatos();

            string sql = "SELECT NOMBBDAT, NOMBSERV, NOMBEMPR, CODIEMPR, empresaPrincipal FROM AD_PDAF " +
                "WHERE empresaPrincipal = @empresaPrincipal";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
                    // The flag is compared with the literal 1 and only the first flagged row is
                    // kept. With no ORDER BY, the query does not fix which row comes first when
                    // several are flagged.
                    cmd.Parameters.AddWithValue("empresaPrincipal", 1);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                        origenBaseDeDatos = ConvierteReaderAObjeto(reader);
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

            return origenBaseDeDatos;
        }
        /// <summary>
        /// Reads columns by name, so it depends on each SELECT in this class supplying all five
        /// columns it reads.
        /// </summary>
        private OrigenBaseDeDatos ConvierteReaderAObjeto(IDataReader reader)
        {
            OrigenBaseDeDatos origenBaseDeDatos = new OrigenBaseDeDatos();
            origenBaseDeDatos.empresaCodigo = ReaderToInt(reader, "CODIEMPR");
            origenBaseDeDatos.nombreBaseDeDatos = ReaderToString(reader, "NOMBBDAT");
            origenBaseDeDatos.nombreEmpresa = ReaderToString(reader, "NOMBEMPR");
            origenBaseDeDatos.nombreServidor = ReaderToString(reader, "NOMBSERV");
            origenBaseDeDatos.empresaPrincipal = ReaderToBoolean(reader, "empresaPrincipal");

            return origenBaseDeDatos;
        }

        /// <summary>
        /// Insert-or-update keyed on empresaCodigo, with one read query deciding the path. Example:
        /// for obj.empresaCodigo 7, if AD_PDAF has a row with CODIEMPR 7 the lookup returns it with
        /// code 7 &gt; 0 and Actualizar runs. If no such row exists, the blank result comes back
        /// and, when its code is not above zero, CrearNuevo inserts a new row.
        /// </summary>
        public bool GuardarActualizar(OrigenBaseDeDatos obj)
        {
            if (!(ObtenerOrigenPorEmpresa(obj.empresaCodigo).empresaCodigo > 0))
               return CrearNuevo(obj);
            return Actualizar(obj);
        }

        private bool CrearNuevo(OrigenBaseDeDatos obj)
        {
            // Inserts all five columns from obj, including CODIEMPR, and the helper's result
            // counts as success only when it is greater than zero.
            string sql = @"INSERT INTO AD_PDAF (NOMBBDAT, NOMBSERV, NOMBEMPR, CODIEMPR, empresaPrincipal)
                           VALUES (@nombreBaseDeDatos, @nombreServidor, @nombreEmpresa, @empresaCodigo, @empresaPrincipal)";

            List<SqlParameter> parametros = new List<SqlParameter>();
            parametros.Add(new SqlParameter("nombreBaseDeDatos", obj.nombreBaseDeDatos));
            parametros.Add(new SqlParameter("nombreServidor", obj.nombreServidor));
            parametros.Add(new SqlParameter("nombreEmpresa", obj.nombreEmpresa));
            parametros.Add(new SqlParameter("empresaCodigo", obj.empresaCodigo));
            parametros.Add(new SqlParameter("empresaPrincipal", obj.empresaPrincipal));

            return base.CrearNuevo(sql, parametros) > 0;
        }

        private bool Actualizar(OrigenBaseDeDatos obj)
        {
            // CODIEMPR only selects the row and is not changed; the other four columns are
            // overwritten from obj. The statement runs through the inherited CrearNuevo helper,
            // and success again means a result above zero.
            string sql = @"UPDATE  AD_PDAF
                           SET NOMBBDAT = @nombreBaseDeDatos,
                               NOMBSERV = @nombreServidor,                               
                               NOMBEMPR = @nombreEmpresa,
                               empresaPrincipal = @empresaPrincipal
                         WHERE CODIEMPR = @empresaCodigo";

            List<SqlParameter> parametros = new List<SqlParameter>();
            parametros.Add(new SqlParameter("nombreBaseDeDatos", obj.nombreBaseDeDatos));
            parametros.Add(new SqlParameter("nombreServidor", obj.nombreServidor));
            parametros.Add(new SqlParameter("nombreEmpresa", obj.nombreEmpresa));
            parametros.Add(new SqlParameter("empresaCodigo", obj.empresaCodigo));
            parametros.Add(new SqlParameter("empresaPrincipal", obj.empresaPrincipal));

            return base.CrearNuevo(sql, parametros) > 0;
        }

        /// <summary>
        /// Inserts without the existence check that GuardarActualizar makes first.
        /// </summary>
        public bool Guardar(OrigenBaseDeDatos obj)
        {
            return CrearNuevo(obj);
        }

        public bool Eliminar()
        {
            return BorrarDeTabla("AD_PDAF", "");
        }
    }
}
