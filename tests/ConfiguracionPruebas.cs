/*
 * Integration tests run the default-configuration and per-company configuration data objects
 * against the database, saving, reading and deleting rows by index and checking what is stored.
 * Each test first deletes the indexes it uses, so rows left by earlier runs cannot change the
 * result. The second test also seeds company-0 rows, so the way Guardar copies values to company 0
 * can be observed.
 */
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.Financ.SP.Configuracion.Infraestructura.Dbo;
using Xunit;

namespace Evveto.Financ.SP.Configuracion.Pruebas
{
    public class ConfiguracionPruebas : Base
    {
        /// <summary>
        /// Builds one row from its four data fields and leaves codigoInterno at its default, so the
        /// tests can see it set when the row is read back.
        /// </summary>
        private static ConfiguracionDefecto Fila(int empresa, string indice, string valor, string seccion)
        {
            return new ConfiguracionDefecto { empresaCodigo = empresa, indice = indice, valor = valor, seccion = seccion };
        }

        [Fact]
        public void ConfiguracionDefectoGuardaActualizaLeeYElimina()
        {
            ConfiguracionDefectoDbo dbo = new ConfiguracionDefectoDbo();
            // Clears leftover moneda rows first, so the assertions do not depend on test order or
            // previous runs.
            dbo.Eliminar("moneda");

            // No company-0 row of that index: the company's own row is saved, and Guardar says so.
            Assert.True(dbo.Guardar(Fila(1, "moneda", "USD", "General")));
            // A second Guardar for the same company and index also succeeds and replaces the first
            // row: the read below returns EUR and Ventas, not USD and General.
            Assert.True(dbo.Guardar(Fila(1, "moneda", "EUR", "Ventas")));
            ConfiguracionDefecto leida = dbo.ObtenerConfiguracion(1, "moneda");
            Assert.True(leida.codigoInterno > 0);
            Assert.Equal((1, "moneda", "EUR", "Ventas"), (leida.empresaCodigo, leida.indice, leida.valor, leida.seccion));

            Assert.True(dbo.Eliminar("moneda"));
            // After deletion the read still returns an object, not null, with codigoInterno 0;
            // that zero is how these tests detect a missing row.
            Assert.Equal(0, dbo.ObtenerConfiguracion(1, "moneda").codigoInterno);
        }

        [Fact]
        public void GuardarCopiaElValorALaEmpresaCeroSalvoEmpresaUsuario()
        {
            ConfiguracionDefectoDbo dbo = new ConfiguracionDefectoDbo();
            dbo.Eliminar("idioma");
            dbo.Eliminar("empresaUsuario");
            // Seeds company 0 with both indexes, so the copy to company 0 can be seen to happen
            // for idioma and not for empresaUsuario.
            Insertar("AD_DEFE (CODIEMPR, INDICE, VALOR, SECCION)", new object[] { 0, "idioma", "es", "General" }, new object[] { 0, "empresaUsuario", "0", "Usuario" });

            Assert.True(dbo.Guardar(Fila(1, "idioma", "en", "Pantalla")));
            // Saving for company 1 overwrote both the value and the section of company 0: es and
            // General became en and Pantalla.
            Assert.Equal(("en", "Pantalla"), (dbo.ObtenerConfiguracion(0, "idioma").valor, dbo.ObtenerConfiguracion(0, "idioma").seccion));
            Assert.True(dbo.Guardar(Fila(1, "idioma", "pt", "Pantalla")));
            Assert.Equal("pt", dbo.ObtenerConfiguracion(0, "idioma").valor);
            Assert.True(dbo.Guardar(Fila(1, "empresaUsuario", "9", "Usuario")));
            // empresaUsuario is the exception: company 0 keeps 0 although company 1 saved 9.
            Assert.Equal("0", dbo.ObtenerConfiguracion(0, "empresaUsuario").valor);

            // Eliminar removes the index for every company, company 0 included.
            Assert.True(dbo.Eliminar("idioma"));
            Assert.Equal(0, dbo.ObtenerConfiguracion(0, "idioma").codigoInterno);
            Assert.Equal(0, dbo.ObtenerConfiguracion(1, "idioma").codigoInterno);
        }

        [Fact]
        public void ConfiguracionRegistrarYObtenerConfiguracionDevuelvenLoGuardado()
        {
            // Removes default rows under empresaUsuario, including any seeded by the test above,
            // before the Configuracion round trip.
            new ConfiguracionDefectoDbo().Eliminar("empresaUsuario");
            ConfiguracionDbo dbo = new ConfiguracionDbo();

            Assert.True(dbo.Registrar(new Entidades.Configuracion { empresaCodigo = 4, empresaUsuario = 12 }));
            Entidades.Configuracion leida = dbo.ObtenerConfiguracion(4);

            Assert.Equal((4, 12), (leida.empresaCodigo, leida.empresaUsuario));

            // A company with no stored row gets the property's default.
            Assert.Equal(0, dbo.ObtenerConfiguracion(5).empresaUsuario);
        }
    }
}
