/*
 * Integration tests cover connection setup through Global and the data objects for users,
 * companies and other tables on a SQL Server database. BuscaParametrosConexion sets static state,
 * the current user, company and connection string, shared by Global and BaseDbo, and the data
 * objects run their queries through it. Changing it with a wrong password or another database
 * therefore changes what every later call sees. The user and company tests empty and reseed
 * AD_EMPR and SE_USUA, so each one asserts against a known set of rows.
 */
using System;
using System.Linq;
using Evveto.FrameWork.BaseDeDatos;
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.Financ.SP.Configuracion.Infraestructura;
using Evveto.Financ.SP.Configuracion.Infraestructura.Dbo;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Evveto.Financ.SP.Configuracion.Pruebas
{
    public class UsuariosYEmpresasPruebas : Base
    {
        [Fact]
        public void BuscaParametrosConexionGuardaLaConexionYElUsuario()
        {
            // Company 3 of this user is the value expected in empresaCodigoActual below.
            Usuario usuario = new Usuario { usuarioCodigo = 5, empresaCodigo = 3 };

            Assert.True(Global.BuscaParametrosConexion(Conexion(), usuario));
            Assert.Same(usuario, Global.currentUsuer);
            Assert.Equal(3, Global.empresaCodigoActual);
            // Both statics must hold the same string, and opening a real connection with it shows
            // the string is usable, not only well formed.
            Assert.Equal(Global.conexionString, BaseDbo.conexionString);
            using (SqlConnection conexion = new SqlConnection(Global.conexionString))
                conexion.Open();

            // A null user clears currentUsuer but leaves empresaCodigoActual at 3 from the
            // previous call.
            Global.BuscaParametrosConexion(Conexion(), null);
            Assert.Null(Global.currentUsuer);
            Assert.Equal(3, Global.empresaCodigoActual);

            // The seguridadIntegrada flag asks for Windows authentication, and the password is not kept.
            Evveto.FrameWork.Entidad.Conexion integrada = Conexion();
            integrada.seguridadIntegrada = true;
            Global.BuscaParametrosConexion(integrada, null);
            // Parsing the result with SqlConnectionStringBuilder checks the keyword values rather
            // than the exact text of the string.
            SqlConnectionStringBuilder cadena = new SqlConnectionStringBuilder(Global.conexionString);
            Assert.Equal((true, false), (cadena.IntegratedSecurity, cadena.PersistSecurityInfo));
        }

        /// <summary>
        /// Company 7, the only one; Ana (active, last company 4), Luis (active, no last company) and
        /// Baja (inactive).
        /// </summary>
        private static void UsuariosDePrueba()
        {
            // Both tables are emptied before seeding, since the expected user lists and the
            // fallback company depend on these rows alone.
            Ejecutar("DELETE FROM AD_EMPR; DELETE FROM SE_USUA");
            Insertar("AD_EMPR", new object[] { 7, "07", "Sur" });
            Insertar("SE_USUA",
                new object[] { 1, "ana", "clave1", "Ana", "A", 4 },
                new object[] { 2, "luis", "clave2", "Luis", "A", null },
                new object[] { 3, "baja", "clave3", "Baja", "I", null });
        }

        [Fact]
        public void ObtenerPorUsuarioClaveEntraSoloConUsuarioActivoYSuClave()
        {
            UsuariosDePrueba();
            UsuarioClienteDbo dbo = new UsuarioClienteDbo();

            Usuario ana = dbo.ObtenerPorUsuarioClave("ana", "clave1");
            Assert.Equal((1, "ana", "Ana", "clave1", 4), (ana.usuarioCodigo, ana.indentificador, ana.nombre, ana.clave, ana.empresaCodigo));
            // Without ULTIEMPR the user gets the first company of AD_EMPR.
            Assert.Equal(7, dbo.ObtenerPorUsuarioClave("luis", "clave2").empresaCodigo);
            // A wrong password or an inactive user yields a Usuario whose indentificador is null,
            // not a null result, so a failed login is detected by that field.
            Assert.Null(dbo.ObtenerPorUsuarioClave("ana", "otra").indentificador);
            Assert.Null(dbo.ObtenerPorUsuarioClave("baja", "clave3").indentificador);
        }

        [Fact]
        public void ObtenerListaYObtenerPorCodigoDanLosUsuariosActivos()
        {
            UsuariosDePrueba();
            UsuarioClienteDbo dbo = new UsuarioClienteDbo();

            // Baja, with state I, is left out; the codes are sorted here so the query's own order
            // does not matter.
            Assert.Equal(new[] { 1, 2 }, dbo.ObtenerLista().Select(u => u.usuarioCodigo).OrderBy(c => c));
            Assert.Equal("Luis", dbo.ObtenerPorCodigo(2).nombre);
            // Asking for the inactive user gives an empty Usuario with code 0 rather than null.
            Assert.Equal(0, dbo.ObtenerPorCodigo(3).usuarioCodigo);
        }

        [Fact]
        public void ObtenerEmpresasFinancNombraCadaEmpresaConSuIdentificador()
        {
            Ejecutar("DELETE FROM AD_EMPR");
            Insertar("AD_EMPR", new object[] { 1, "01", "Norte" }, new object[] { 2, "02", "Sur" });
            EmpresaDbo dbo = new EmpresaDbo();

            // nombre joins identificador and the company name with one space, so 02 and Sur give
            // 02 Sur.
            Assert.Equal(new[] { "01 Norte", "02 Sur" }, dbo.ObtenerEmpresasFinanc().Select(e => e.nombre).OrderBy(n => n));
            Assert.Equal(2, dbo.ObtenerEmpresasFinanc(Conexion()).Count);
            Empresa sur = dbo.ObtenerEmpresasFinanc(2, Conexion());
            Assert.Equal((2, "02", "02 Sur"), (sur.empresaCodigo, sur.identificador, sur.nombre));
            // The list is filtered by the given code: 1 yields only company 1, and 9, which has no
            // row, yields an empty list rather than null.
            Assert.Equal(new[] { 1 }, dbo.ObtenerListaEmpresasFinanc(1, Conexion()).Select(e => e.empresaCodigo));
            Assert.Empty(dbo.ObtenerListaEmpresasFinanc(9, Conexion()));
        }

        [Fact]
        public void LosErroresDeLaBaseLleganComoApplicationExceptionConLaSqlExceptionDentro()
        {
            // A wrong password makes the next data call fail, and the failure reaches the caller
            // as ApplicationException with the SqlException as InnerException.
            Global.BuscaParametrosConexion(Conexion(password: "otra"), null);
            Assert.IsType<SqlException>(Assert.Throws<ApplicationException>(() => new CobradorDbo().ObtenerLista()).InnerException);

            // A database without the schema: every table is missing.
            Global.BuscaParametrosConexion(Conexion(baseDeDatos: "postgres"), null);
            Assert.IsType<SqlException>(Assert.Throws<ApplicationException>(() => new SucursalDbo().ObtenerLista(1)).InnerException);
            OrigenBaseDeDatos origen = new OrigenBaseDeDatos { empresaCodigo = 1, nombreBaseDeDatos = "B", nombreServidor = "S", nombreEmpresa = "E" };
            // Writes are checked too: Guardar and Eliminar of OrigenBaseDeDatosDbo wrap the
            // SqlException the same way the reads do.
            Assert.IsType<SqlException>(Assert.Throws<ApplicationException>(() => new OrigenBaseDeDatosDbo().Guardar(origen)).InnerException);
            Assert.IsType<SqlException>(Assert.Throws<ApplicationException>(() => new OrigenBaseDeDatosDbo().Eliminar()).InnerException);
        }
    }
}
