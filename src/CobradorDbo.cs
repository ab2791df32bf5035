/*
 * Loads every row of PR_COBR and maps each one to a Cobrador with its code, identifier and
 * description. It uses the connection string kept in Global.conexionString. Connection, argument
 * and SQL errors are wrapped in ApplicationException, with the original as the inner exception.
 */
using Evveto.FrameWork.BaseDeDatos;
using Evveto.Financ.SP.Configuracion.Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class CobradorDbo : BaseDbo
    {

		#region ObtenerLista
		public List<Cobrador> ObtenerLista()
		{
			List<Cobrador> lista = new List<Cobrador>();

			// There is no company filter and no ORDER BY, so rows from every company come back in
			// whatever order the server returns them.
			string query = @"SELECT * FROM PR_COBR ";

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(Evveto.Financ.SP.Configuracion.Infraestructura.Global.conexionString))
				{
					sqlConnection.Open();
					SqlCommand sqlCommand = new SqlCommand(query, sqlConnection);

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
        /// Copies only the three columns the entity holds; any other columns from SELECT * are
        /// ignored.
        /// </summary>
        private Cobrador ConvierteReaderAObjeto(IDataReader reader)
        {
            Cobrador objeto = new Cobrador();

			objeto.CODICOBR = ReaderToInt(reader, "CODICOBR");
			objeto.IDENCOBR = ReaderToString(reader, "IDENCOBR");
			objeto.DESCCOBR = ReaderToString(reader, "DESCCOBR");

			return objeto;
        }

    }
}
