/*
 * Loads every AD_PSDE row together with its linked Servidor, Sucursal, Caracteristica, Grupo and
 * Cobrador, and inserts new AD_PSDE rows from those same nested objects. ObtenerLista left-joins
 * the five lookup tables and turns missing keys into 0. ConvierteReaderAObjeto then builds a
 * populated nested object only where its key is positive, leaving a default-constructed one
 * otherwise. CrearNuevo reverses that convention by storing 0 as NULL, so a detail read by
 * ObtenerLista keeps its missing links when written back. Eliminar and EliminarServidores delete
 * through the inherited BorrarDeTabla helper.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.FrameWork.BaseDeDatos;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    public class ProcesoServidorDetalleDbo : BaseDbo
    {
        public List<ProcesoServidorDetalle> ObtenerLista()
        {
            List<ProcesoServidorDetalle> lista = new List<ProcesoServidorDetalle>();

            // The LEFT JOINs keep an AD_PSDE row even when a linked key is NULL or has no match,
            // and ISNULL then yields 0 for that key. CA.CODISUCU is aliased SUCUCARA because
            // SU.CODISUCU already occupies the CODISUCU name in the result.
            string sql = "SELECT PS.CODIPSDE " +
                "\r\n, ISNULL(PD.CODIPDAS,0) AS CODIPDAS, PD.DESCSERV, PD.DIRRSERV, PD.ESTASERV, PD.SITISERV" +
                "\r\n, ISNULL(SU.CODIEMPR,0) AS CODIEMPR, ISNULL(SU.CODISUCU,0) AS CODISUCU, SU.IDENSUCU, SU.DESCSUCU" +
                "\r\n, ISNULL(CA.CODICARA,0) AS CODICARA, ISNULL(CA.CODISUCU,0) AS SUCUCARA, CA.IDENCARA, CA.DESCCARA" +
                "\r\n, ISNULL(GR.CODIGRUP,0) AS CODIGRUP, GR.IDENGRUP, GR.DESCGRUP" +
                "\r\n, ISNULL(CO.CODICOBR,0) AS CODICOBR, CO.IDENCOBR, CO.DESCCOBR" +
                "\r\nFROM AD_PSDE AS PS" +
                "\r\nLEFT JOIN AD_PDAS AS PD ON PS.CODIPDAS = PD.CODIPDAS" +
                "\r\nLEFT JOIN GE_SUCU AS SU ON PS.CODISUCU = SU.CODISUCU" +
                "\r\nLEFT JOIN PR_CARA AS CA ON PS.CODICARA = CA.CODICARA" +
                "\r\nLEFT JOIN PR_GRUP AS GR ON PS.CODIGRUP = GR.CODIGRUP" +
                "\r\nLEFT JOIN PR_COBR AS CO ON PS.CODICOBR = CO.CODICOBR ";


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
        /// All five nested objects are created first, so none is null even when its link is
        /// missing. CrearNuevo relies on this because it dereferences all five.
        /// </summary>
        private ProcesoServidorDetalle ConvierteReaderAObjeto(IDataReader reader)
        {
            ProcesoServidorDetalle procesoServidorDetalle = new ProcesoServidorDetalle();
            procesoServidorDetalle.CODIPSDE = ReaderToInt(reader, "CODIPSDE");
            procesoServidorDetalle.servidor = new Servidor();
            procesoServidorDetalle.sucursal = new Sucursal();
            procesoServidorDetalle.caracteristica = new Caracteristica();
            procesoServidorDetalle.grupo = new Grupo();
            procesoServidorDetalle.cobrador = new Cobrador();

            // Example: a row whose CODIPDAS is NULL reads as 0, fails this test and keeps the
            // empty Servidor created above.
            if (ReaderToInt(reader, "CODIPDAS") > 0)
                procesoServidorDetalle.servidor = new Servidor(ReaderToInt(reader, "CODIPDAS"), ReaderToString(reader, "DESCSERV"), ReaderToString(reader, "DIRRSERV"), 
                      ReaderToString(reader, "SITISERV"), ReaderToString(reader, "ESTASERV"));
            if (ReaderToInt(reader, "CODISUCU") > 0)
                procesoServidorDetalle.sucursal = new Sucursal(ReaderToInt(reader, "CODIEMPR"), ReaderToInt(reader, "CODISUCU"), ReaderToString(reader, "IDENSUCU"), 
                      ReaderToString(reader, "DESCSUCU"));
            // CODIEMPR comes from the GE_SUCU join for Sucursal, Caracteristica and Grupo alike.
            // For example, a row with CODICARA 4 but no matching GE_SUCU row reads CODIEMPR as 0,
            // and Caracteristica is built with that 0.
            if (ReaderToInt(reader, "CODICARA") > 0)
                procesoServidorDetalle.caracteristica = new Caracteristica(ReaderToInt(reader, "CODIEMPR"), ReaderToInt(reader, "SUCUCARA"), ReaderToInt(reader, "CODICARA"), 
                      ReaderToString(reader, "IDENCARA"), ReaderToString(reader, "DESCCARA"));
            if (ReaderToInt(reader, "CODIGRUP") > 0)
                procesoServidorDetalle.grupo = new Grupo(ReaderToInt(reader, "CODIEMPR"), ReaderToInt(reader, "CODIGRUP"), ReaderToString(reader, "IDENGRUP"), 
                      ReaderToString(reader, "DESCGRUP"));
            if (ReaderToInt(reader, "CODICOBR") > 0)
                procesoServidorDetalle.cobrador = new Cobrador(ReaderToInt(reader, "CODICOBR"), ReaderToString(reader, "IDENCOBR"), ReaderToString(reader, "DESCCOBR"));

            return procesoServidorDetalle;
        }

        public bool Eliminar()
        {
            return BorrarDeTabla("AD_PSDE", "");
        }

        public bool EliminarServidores()
        {
            // The WHERE text selects AD_PDAS rows whose CODIPDAS is not referenced by any AD_PSDE
            // row.
            return BorrarDeTabla("AD_PDAS", "WHERE CODIPDAS NOT IN (SELECT D.CODIPDAS FROM AD_PSDE AS D)");
        }

        public bool Guardar(ProcesoServidorDetalle obj)
        {
            return CrearNuevo(obj);
        }

        private bool CrearNuevo(ProcesoServidorDetalle obj)
        {
            // Each CASE turns a 0 key into NULL, mirroring the ISNULL(...,0) in ObtenerLista. For
            // example, a detail with CODIGRUP 0 is stored with a NULL CODIGRUP and reads back as
            // an empty Grupo.
            string sql = @"INSERT INTO AD_PSDE (CODIPDAS, CODISUCU, CODICARA, CODIGRUP, CODICOBR)
                           VALUES (
CASE WHEN @CODIPDAS = 0 THEN NULL ELSE @CODIPDAS END, 
CASE WHEN @CODISUCU = 0 THEN NULL ELSE @CODISUCU END, 
CASE WHEN @CODICARA = 0 THEN NULL ELSE @CODICARA END, 
CASE WHEN @CODIGRUP = 0 THEN NULL ELSE @CODIGRUP END, 
CASE WHEN @CODICOBR = 0 THEN NULL ELSE @CODICOBR END)";

            // All five nested objects must be non-null, since each is dereferenced to get its key.
            List<SqlParameter> parametros = new List<SqlParameter>();
            parametros.Add(new SqlParameter("CODIPDAS", obj.servidor.codigoInterno));
            parametros.Add(new SqlParameter("CODISUCU", obj.sucursal.CODISUCU));
            parametros.Add(new SqlParameter("CODICARA", obj.caracteristica.CODICARA));
            parametros.Add(new SqlParameter("CODIGRUP", obj.grupo.CODIGRUP));
            parametros.Add(new SqlParameter("CODICOBR", obj.cobrador.CODICOBR));

            return base.CrearNuevo(sql, parametros) > 0;
        }

    }
}
