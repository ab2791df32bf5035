/*
 * Reads characteristic rows from PR_CARA for one company and maps each row to a Caracteristica.
 * The second overload also narrows the rows to one branch, plus the rows that have no branch. Both
 * overloads open their own connection from Global.conexionString, so
 * Global.BuscaParametrosConexion must have run first. Each runs a parameterized query and sends
 * every row through the shared private mapper. Connection, argument and SQL errors are rethrown as
 * ApplicationException, with the original error as the inner exception.
 */
using Evveto.FrameWork.BaseDeDatos;
using Evveto.Financ.SP.Configuracion.Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class CaracteristicaDbo : BaseDbo
    {

		#region ObtenerLista
		public List<Caracteristica> ObtenerLista(int CODIEMPR)
		{
			List<Caracteristica> lista = new List<Caracteristica>();

			// Rows come back sorted by IDENCARA. A company with no rows gives an empty list, not
			// null.
			string query = @"SELECT * FROM PR_CARA WHERE CODIEMPR=@CODIEMPR ORDER BY IDENCARA";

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
		public List<Caracteristica> ObtenerLista(int CODIEMPR, int CODISUCU)
		{
			List<Caracteristica> lista = new List<Caracteristica>();

			// ISNULL turns a null CODISUCU into 0, so rows with no branch match any branch asked
			// for. For example, CODISUCU 3 returns rows with branch 3, branch 0 or a null branch.
			// CODISUCU 0 returns only the rows with branch 0 or a null branch.
			string query = @"SELECT * FROM PR_CARA WHERE CODIEMPR=@CODIEMPR AND ISNULL(CODISUCU,0) IN(@CODISUCU,0) ORDER BY IDENCARA";

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Evveto.Financ.SP.Configuracion.Infraestructura.Global.conexionString))
				{
					sqlConnection.Open();
					SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);
					sqlCommand.Parameters.AddWithValue("CODIEMPR", CODIEMPR);
					sqlCommand.Parameters.AddWithValue("CODISUCU", CODISUCU);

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
		/// SELECT * may return more columns, but only these four are copied. Both overloads depend
		/// on it, so a new column needs a line here.
		/// </summary>
		private Caracteristica ConvierteReaderAObjeto(IDataReader reader)
        {
            Caracteristica objeto = new Caracteristica();

			objeto.CODIEMPR = ReaderToInt(reader, "CODIEMPR");
			objeto.CODICARA = ReaderToInt(reader, "CODICARA");
			objeto.IDENCARA = ReaderToString(reader, "IDENCARA");
			objeto.DESCCARA = ReaderToString(reader, "DESCCARA");

			return objeto;
        }

    }
}
