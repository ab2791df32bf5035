/*
 * Reads and writes key/value settings in AD_DEFE, where each row is identified by company
 * (CODIEMPR) and key (INDICE). Guardar is the public way to write. It looks up the row first and
 * then calls Actualizar if the row exists or CrearNuevo if it does not. After writing the
 * company's own row, both private writers copy the value and section onto the company 0 row with
 * the same INDICE, except for the "empresaUsuario" key. That copy is an UPDATE only, so it changes
 * an existing company 0 row but never creates one. Eliminar removes a key from every company at
 * once.
 */
using Evveto.FrameWork.BaseDeDatos;
using Evveto.Financ.SP.Configuracion.Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class ConfiguracionDefectoDbo : BaseDbo
    {
        #region ObtenerConfiguracion
        /// <summary>
        /// Obtiene el valor de una configuracion
        /// </summary>
        public ConfiguracionDefecto ObtenerConfiguracion(int empresaCodigo, string indice)
        {
            // When no row matches, this blank object is returned instead of null. Guardar relies
            // on its codigoInterno not being greater than zero.
            ConfiguracionDefecto obj = new ConfiguracionDefecto();
            string query = @"SELECT CINTPUB, CODIEMPR, VALOR, INDICE, SECCION
                           FROM AD_DEFE WHERE CODIEMPR = @empresaCodigo AND INDICE = @indice";

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(Evveto.Financ.SP.Configuracion.Infraestructura.Global.conexionString))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("empresaCodigo", empresaCodigo);
                    sqlCommand.Parameters.AddWithValue("indice", indice);
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    // If more than one row has the same company and key, only the first one read
                    // is used.
                    if (reader.Read())
                    {
                        obj = ConvierteReaderAObjeto(reader);
                    }
                }
            }
            catch (InvalidOperationException invOpe)
            {
                throw new ApplicationException("No se pudo obtener datos", invOpe);
            }
            catch (ArgumentException argEx)
            {
                throw new ApplicationException("No se pudo obtener datos", argEx);
            }
            catch (SqlException sqLex)
            {
                throw new ApplicationException("No se pudo obtener datos", sqLex);
            }
            return obj;
        }
        #endregion

        #region ConvierteReaderAObjeto
        /// <summary>
        /// CINTPUB is read into codigoInterno, which Guardar uses to tell whether a row already
        /// exists.
        /// </summary>
        private ConfiguracionDefecto ConvierteReaderAObjeto(IDataReader reader)
        {
            ConfiguracionDefecto objeto = new ConfiguracionDefecto();

            objeto.codigoInterno = ReaderToInt(reader, "CINTPUB");
            objeto.empresaCodigo = ReaderToInt(reader, "CODIEMPR");
            objeto.indice = ReaderToString(reader, "INDICE");
            objeto.valor = ReaderToString(reader, "VALOR");
            objeto.seccion = ReaderToString(reader, "SECCION");

            return objeto;
        }
        #endregion

        #region CrearNuevo
        /// <summary>
        /// Inserts the company's row. The row's CINTPUB is not set here, so it must be filled on
        /// the database side.
        /// </summary>
        private bool CrearNuevo(ConfiguracionDefecto obj)
        {
            bool resultado;
            string query = @"INSERT INTO AD_DEFE(CODIEMPR, INDICE, VALOR, SECCION)
                            VALUES(@empresaCodigo, @indice, @valor, @seccion)";

            List<SqlParameter> parametros = new List<SqlParameter>()
            {
                new SqlParameter("empresaCodigo", obj.empresaCodigo),
                new SqlParameter("indice", obj.indice),
                new SqlParameter("valor", obj.valor),
                new SqlParameter("seccion", obj.seccion)
            };

            // The method's result is true when base.CrearNuevo reports a count above zero for the
            // insert.
            resultado = base.CrearNuevo(query, parametros) > 0;

            // "empresaUsuario" is the one key that stays per company and is never copied to
            // company 0.
            if (obj.indice != "empresaUsuario")
            {
                // When obj.empresaCodigo is already 0, this updates the row just inserted a second
                // time, with the same values.
                query = @"UPDATE AD_DEFE SET valor = @valor, seccion = @seccion WHERE indice = @indice AND CODIEMPR = 0";

                List<SqlParameter> parametrosCero = new List<SqlParameter>()
                {
                    new SqlParameter("indice", obj.indice),
                    new SqlParameter("seccion", obj.seccion),
                    new SqlParameter("valor", obj.valor)
                };

                // The result stays that of the company's own row.
                base.CrearNuevo(query, parametrosCero);
            }

            return resultado;

        }
        #endregion

        #region Actualizar
        /// <summary>
        /// Updates the company's row, then copies the same value to company 0 in the same way as
        /// CrearNuevo.
        /// </summary>
        private bool Actualizar(ConfiguracionDefecto obj)
        {
            bool resultado;
            string query = @"UPDATE AD_DEFE SET VALOR = @valor, SECCION = @seccion
                            WHERE CODIEMPR = @empresaCodigo 
                                  AND INDICE = @indice";
            List<SqlParameter> parametros = new List<SqlParameter>()
            {
                new SqlParameter("empresaCodigo", obj.empresaCodigo),
                new SqlParameter("indice", obj.indice),
                new SqlParameter("seccion", obj.seccion),
                new SqlParameter("valor", obj.valor)
            };

            // base.CrearNuevo runs the UPDATE here too. The result is true only if at least one
            // row matched the company and key.
            resultado = base.CrearNuevo(query, parametros) > 0;

            if (obj.indice != "empresaUsuario")
            {
                query = @"UPDATE AD_DEFE SET valor = @valor, seccion = @seccion WHERE indice = @indice AND CODIEMPR = 0";

                List<SqlParameter> parametrosCero = new List<SqlParameter>()
                {
                    new SqlParameter("indice", obj.indice),
                    new SqlParameter("seccion", obj.seccion),
                    new SqlParameter("valor", obj.valor)
                };

                base.CrearNuevo(query, parametrosCero);
            }
            return resultado;
        }
        #endregion
        /// <summary>
        /// For example, for company 5 and key "moneda": if the existing row has CINTPUB 12, it is
        /// updated; if there is no row, codigoInterno is not above zero and a new row is inserted.
        /// </summary>
        public bool Guardar(ConfiguracionDefecto obj)
        {
            if (ObtenerConfiguracion(obj.empresaCodigo, obj.indice).codigoInterno > 0)
                return Actualizar(obj);
            else
                return CrearNuevo(obj);
        }

        public bool Eliminar(string indice)
        {
            // The WHERE has no company condition, so the key is deleted for all companies. Single
            // quotes are doubled before the text goes into the literal, so O'Brien becomes
            // 'O''Brien'. A null indice becomes an empty string.
            return base.BorrarDeTabla("AD_DEFE", String.Format("WHERE indice = '{0}'", (indice ?? String.Empty).Replace("'", "''")));
        }
    }
}
