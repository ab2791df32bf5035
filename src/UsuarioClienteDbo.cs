/*
 * Reads active SE_USUA rows (ESTAUSUA = 'A') as Usuario objects: all of them, one by code, or one
 * matching an identifier and clave. Every query turns a NULL ULTIEMPR into 0.
 * ConvierteReaderAObjeto then replaces any non-positive value with the code of the first company
 * from EmpresaDbo.ObtenerEmpresasFinanc. The single-row lookups return a blank Usuario instead of
 * null when nothing matches.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class UsuarioClienteDbo : BaseDbo
    {
        public List<Usuario> ObtenerLista()
        {
            List<Usuario> lista = new List<Usuario>();

            // ISNULL makes a missing ULTIEMPR read as 0, which is the value ConvierteReaderAObjeto
            // uses to fall back to a default company.
            string sql = "SELECT ISNULL(ULTIEMPR,0) AS ULTIEMPR, CODIUSUA, " +
                        "\r\n                          IDENUSUA, CLAVUSUA, NOMBUSUA FROM SE_USUA  WHERE ESTAUSUA = 'A'";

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

        public Usuario ObtenerPorCodigo(int usuarioCodigo)
        {
            // Returned unchanged when no active user has this code, including when the code exists
            // but ESTAUSUA is not 'A'.
            Usuario usuario = new Usuario();

            string sql = " SELECT ISNULL(ULTIEMPR,0) AS ULTIEMPR, CODIUSUA, IDENUSUA," +
                        "\r\n                          CLAVUSUA, NOMBUSUA FROM SE_USUA  WHERE ESTAUSUA = 'A' AND CODIUSUA = @usuarioCodigo";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
                    cmd.Parameters.AddWithValue("usuarioCodigo", usuarioCodigo);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                        usuario = ConvierteReaderAObjeto(reader);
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

            return usuario;
        }

        public Usuario ObtenerPorUsuarioClave(string usuario, string clave)
        {
            Usuario entidadUsuario = new Usuario();

            // Both parameters must match in the same active row. Any mismatch, or an inactive
            // user, leaves the blank Usuario as the result, and only the first matching row is
            // mapped.
            string sql = " SELECT ISNULL(ULTIEMPR,0) AS ULTIEMPR, CODIUSUA, IDENUSUA, " +
                        "\r\n                          CLAVUSUA, NOMBUSUA FROM SE_USUA" +
                        "\r\n                            WHERE ESTAUSUA = 'A' " +
                        "\r\n                          AND IDENUSUA = @usuario  AND CLAVUSUA = @clave";

            try
            {
                using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                {
                    conexion.Open();

                    SqlCommand cmd = new SqlCommand(sql, conexion);
                    cmd.Parameters.AddWithValue("usuario", usuario);
                    cmd.Parameters.AddWithValue("clave", clave);
                    SqlDataReader reader = cmd.ExecuteReader();

                    if (reader.Read())
                        entidadUsuario = ConvierteReaderAObjeto(reader);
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

            return entidadUsuario;
        }

        private Usuario ConvierteReaderAObjeto(IDataReader reader)
        {
            Usuario usuario = new Usuario();
            usuario.usuarioCodigo = ReaderToInt(reader, "CODIUSUA");
            usuario.indentificador = ReaderToString(reader, "IDENUSUA");
            usuario.nombre = ReaderToString(reader, "NOMBUSUA");
            usuario.clave = ReaderToString(reader, "CLAVUSUA");
            usuario.empresaCodigo = ReaderToInt(reader, "ULTIEMPR");

            // Example: a row with ULTIEMPR NULL reads as 0 here, so the first element returned by
            // ObtenerEmpresasFinanc supplies empresaCodigo. This needs that result to hold at
            // least one company. It also runs once per such row while the calling method's reader
            // is still open.
            if (usuario.empresaCodigo <= 0)
            {
                EmpresaDbo empresaDbo = new EmpresaDbo();
                usuario.empresaCodigo = empresaDbo.ObtenerEmpresasFinanc(Global.informacionConexion)[0].empresaCodigo;
            }
            return usuario;
        }
    }
}
