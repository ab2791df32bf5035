/*
 * Reads group rows from PR_GRUP for one company and maps each row to a Grupo. The second overload
 * also narrows the rows to one characteristic, plus the rows that have none. Both overloads
 * connect with Global.conexionString, so Global.BuscaParametrosConexion must have set it first.
 * Each runs a parameterized query and sends every row through the shared mapper. Connection,
 * argument and SQL errors are rethrown as ApplicationException with the original as the inner
 * exception.
 */
using Evveto.FrameWork.BaseDeDatos;
using Evveto.Financ.SP.Configuracion.Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class GrupoDbo : BaseDbo
    {

		#region ObtenerLista
		public List<Grupo> ObtenerLista(int CODIEMPR)
		{
			List<Grupo> lista = new List<Grupo>();

			// Rows are sorted by IDENGRUP, and an empty result gives an empty list.
			string query = @"SELECT * FROM PR_GRUP WHERE CODIEMPR=@CODIEMPR ORDER BY IDENGRUP";

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Evveto.Financ.SP.Configuracion.Infraestructura.Global.conexionString))
				{
					sqlConnection.Open();
					SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
					sqlCommand.Parameters.AddWithValue("CODIEMPR", CODIEMPR);

					SqlDataReader reader = sqlCommand.ExecuteReader();
					while (reader.Read())
					{
						lista.Add(ConvierteReaderAObjeto(reader));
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
		#endregion

		#region ObtenerLista
		public List<Grupo> ObtenerLista(int CODIEMPR, int CODICARA)
		{
			List<Grupo> lista = new List<Grupo>();

			// A null CODICARA counts as 0, so groups with no characteristic match every
			// characteristic. For example, CODICARA 7 returns groups with characteristic 7, 0 or
			// null. Passing 0 returns only the groups with 0 or null.
			string query = @"SELECT * FROM PR_GRUP WHERE CODIEMPR=@CODIEMPR AND ISNULL(CODICARA,0) IN (@CODICARA,0) ORDER BY IDENGRUP";

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Evveto.Financ.SP.Configuracion.Infraestructura.Global.conexionString))
				{
					sqlConnection.Open();
					SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
					sqlCommand.Parameters.AddWithValue("CODIEMPR", CODIEMPR);
					sqlCommand.Parameters.AddWithValue("CODICARA", CODICARA);

					SqlDataReader reader = sqlCommand.ExecuteReader();
					while (reader.Read())
					{
						lista.Add(ConvierteReaderAObjeto(reader));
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
		#endregion



		/// <summary>
		/// Only these four columns of the SELECT * result are copied into the Grupo.
		/// </summary>
		private Grupo ConvierteReaderAObjeto(IDataReader reader)
        {
            Grupo objeto = new Grupo();

			objeto.CODIEMPR = ReaderToInt(reader, "CODIEMPR");
			objeto.CODIGRUP = ReaderToInt(reader, "CODIGRUP");
			objeto.IDENGRUP = ReaderToString(reader, "IDENGRUP");
			objeto.DESCGRUP = ReaderToString(reader, "DESCGRUP");

			return objeto;
        }

    }
}
