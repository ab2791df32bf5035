/*
 * Reads companies from AD_EMPR. Each method builds its own connection string from the Conexion it
 * is given rather than using Global.conexionString, so it can query a database other than the
 * current one. The parameterless overload passes Global.informacionConexion, which is only set
 * after Global.BuscaParametrosConexion. There are three queries: all companies, one company as a
 * single object, and one company as a list. All three share one row mapper. Connection, argument
 * and SQL errors are wrapped in ApplicationException with the original as the inner exception. A
 * bad connection string surfaces through the ArgumentException path, because SqlConnection's
 * constructor throws that type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using System.Data;
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;


namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class EmpresaDbo : BaseDbo
    {

        #region ConvierteReaderAEmpresaFinanc
        /// <summary>
        /// NOMBRE is built in SQL as IDENEMPR, a space, then NOMBEMPR, so nombre already includes
        /// the identifier. For example, "01" and "Norte" become "01 Norte".
        /// </summary>
        private Entidades.Empresa ConvierteReaderAEmpresaFinanc(IDataReader reader)
        {
            Empresa obj = new Empresa();
            obj.empresaCodigo = ReaderToInt(reader, "EMPRESACODIGO");
            obj.identificador = ReaderToString(reader, "IDENEMPR");
            obj.nombre = ReaderToString(reader, "NOMBRE");

            return obj;
        }
        #endregion


        /// <summary>
        /// Fills the placeholders one at a time with string.Replace. A null field removes its
        /// placeholder, so a null usuario leaves "User ID=" empty. For example, servidor "srv",
        /// baseDeDatos "fin" and seguridadIntegrada true give "Data Source=srv;Initial
        /// Catalog=fin;Integrated Security=true;...". The format matches the one Global builds, but
        /// the result here is returned and not stored anywhere.
        /// </summary>
        private String StringConexion(FrameWork.Entidad.Conexion informacionConexion)
        {
            String strConexionMaestra = @"Data Source=@servidor;Initial Catalog=@baseDeDatos;Integrated Security=@seguridadIntegrada;User ID=@usuario;Password=@password; Encrypt=False";

            strConexionMaestra = strConexionMaestra.Replace("@servidor", informacionConexion.servidor);
            strConexionMaestra = strConexionMaestra.Replace("@baseDeDatos", informacionConexion.baseDeDatos);
            strConexionMaestra = strConexionMaestra.Replace("@usuario", informacionConexion.usuario);
            strConexionMaestra = strConexionMaestra.Replace("@password", informacionConexion.password);

            if (informacionConexion.seguridadIntegrada)
                strConexionMaestra = strConexionMaestra.Replace("@seguridadIntegrada", "true");
            else
                strConexionMaestra = strConexionMaestra.Replace("@seguridadIntegrada", "false");
            return strConexionMaestra;
        }
        /// <summary>
        /// Lista de empresas de la BD financiera
        /// </summary>
        public List<Empresa> ObtenerEmpresasFinanc()
        {
            // If Global.informacionConexion is still null, StringConexion throws a
            // NullReferenceException, which none of the catch blocks below turn into an
            // ApplicationException.
            return ObtenerEmpresasFinanc(Global.informacionConexion);
        }
        /// <summary>
        /// Lista de empresas de la BD financiera
        /// </summary>
        public List<Empresa> ObtenerEmpresasFinanc(FrameWork.Entidad.Conexion conexion)
        {
            List<Empresa> lista = new List<Empresa>();
            // There is no filter and no ORDER BY, so every company comes back in the server's
            // order.
            string strQuery = @"SELECT CODIEMPR AS EMPRESACODIGO, IDENEMPR + ' ' + NOMBEMPR AS NOMBRE, IDENEMPR FROM AD_EMPR";

            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(StringConexion(conexion)))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(strQuery, sqlConnection);
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        lista.Add(ConvierteReaderAEmpresaFinanc(reader));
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
            return lista;
        }
        /// <summary>
        /// Obtiene una empresa de la BD financiera
        /// </summary>
        public Empresa ObtenerEmpresasFinanc(int empresaCodigo, FrameWork.Entidad.Conexion conexion)
        {
            string query = @"SELECT CODIEMPR AS EMPRESACODIGO, IDENEMPR + ' ' + NOMBEMPR AS NOMBRE, IDENEMPR FROM AD_EMPR WHERE CODIEMPR = @empresaCodigo";


            // A company code that is not found gives this empty Empresa rather than null, so
            // callers must check its fields.
            Empresa obj = new Empresa();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(StringConexion(conexion)))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("empresaCodigo", empresaCodigo);
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    // Only the first matching row is read.
                    if (reader.Read())
                    {
                        obj = ConvierteReaderAEmpresaFinanc(reader);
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
        /// <summary>
        /// Runs the same query as the single-company overload, but collects every matching row. An
        /// unknown code gives an empty list, which is easier to test than an empty Empresa.
        /// </summary>
        public List<Empresa> ObtenerListaEmpresasFinanc(int empresaCodigo, FrameWork.Entidad.Conexion conexion)
        {
            string query = @"SELECT CODIEMPR AS EMPRESACODIGO, IDENEMPR + ' ' + NOMBEMPR AS NOMBRE, IDENEMPR FROM AD_EMPR WHERE CODIEMPR = @empresaCodigo";


            List<Empresa> listaEmpresa = new List<Empresa>();
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(StringConexion(conexion)))
                {
                    sqlConnection.Open();
                    SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("empresaCodigo", empresaCodigo);
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        listaEmpresa.Add(ConvierteReaderAEmpresaFinanc(reader));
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
            return listaEmpresa;
        }

    }
}
