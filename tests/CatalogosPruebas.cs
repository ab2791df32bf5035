/*
 * Checks the catalog Dbo classes against the shared database: each test deletes the rows it
 * touches, inserts its own through Base.Insertar, then reads through a Dbo and compares the
 * entities. Base's constructor connects Global before every test, and the serial run set in Base
 * keeps tests from seeing each other's rows. Rows inserted without a column list must follow the
 * table's column order.
 */
using System.Linq;
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.Financ.SP.Configuracion.Infraestructura.Dbo;
using Xunit;

namespace Evveto.Financ.SP.Configuracion.Pruebas
{
    public class CatalogosPruebas : Base
    {
        [Fact]
        public void SucursalObtenerListaDaLasDeLaEmpresaPorIdentificador()
        {
            Ejecutar("DELETE FROM GE_SUCU WHERE CODIEMPR IN (1, 2)");
            // Columns go in table order: company, branch, identifier, description. B goes in
            // before A, so the expected A, B must come from the list's ordering.
            Insertar("GE_SUCU", new object[] { 1, 2, "B", "Centro" }, new object[] { 1, 1, "A", "Puerto" }, new object[] { 2, 3, "C", "Otra" });

            var lista = new SucursalDbo().ObtenerLista(1);

            Assert.Equal(new[] { "A", "B" }, lista.Select(s => s.IDENSUCU));
            // lista[0] is row A, inserted as 1, 1, "A", "Puerto".
            Assert.Equal((1, 1, "Puerto"), (lista[0].CODIEMPR, lista[0].CODISUCU, lista[0].DESCSUCU));
        }

        [Fact]
        public void CaracteristicaObtenerListaPorSucursalIncluyeLasCompartidas()
        {
            Ejecutar("DELETE FROM PR_CARA WHERE CODIEMPR IN (1, 2)");
            // These are company 1 rows on branches 5, 0, NULL and 7, plus a company 2 row on
            // branch 5; the third value is CODICARA.
            Insertar("PR_CARA",
                new object[] { 1, 5, 1, "C1", "De la 5" },
                new object[] { 1, 0, 2, "C2", "De la 0" },
                new object[] { 1, null, 3, "C3", "Sin sucursal" },
                new object[] { 1, 7, 4, "C4", "De la 7" },
                new object[] { 2, 5, 5, "C5", "Otra empresa" });
            CaracteristicaDbo dbo = new CaracteristicaDbo();

            Assert.Equal(new[] { "C1", "C2", "C3", "C4" }, dbo.ObtenerLista(1).Select(c => c.IDENCARA));
            var deLa5 = dbo.ObtenerLista(1, 5);
            // Branch 5 gives C1 directly, plus C2 (branch 0) and C3 (NULL) as shared; C4 of branch
            // 7 and C5 of company 2 stay out.
            Assert.Equal(new[] { "C1", "C2", "C3" }, deLa5.Select(c => c.IDENCARA));
            Assert.Equal((1, 1, "De la 5"), (deLa5[0].CODIEMPR, deLa5[0].CODICARA, deLa5[0].DESCCARA));
        }

        [Fact]
        public void GrupoObtenerListaPorCaracteristicaIncluyeLosCompartidos()
        {
            Ejecutar("DELETE FROM PR_GRUP WHERE CODIEMPR IN (1, 2)");
            // The second value is the group's characteristic, in the same 3, 0, NULL, 8 pattern as
            // the branch test; Grupo keeps no field for it.
            Insertar("PR_GRUP",
                new object[] { 1, 3, 1, "G1", "De la 3" },
                new object[] { 1, 0, 2, "G2", "De la 0" },
                new object[] { 1, null, 3, "G3", "Sin caracteristica" },
                new object[] { 1, 8, 4, "G4", "De la 8" },
                new object[] { 2, 3, 5, "G5", "Otra empresa" });
            GrupoDbo dbo = new GrupoDbo();

            Assert.Equal(new[] { "G1", "G2", "G3", "G4" }, dbo.ObtenerLista(1).Select(g => g.IDENGRUP));
            var deLa3 = dbo.ObtenerLista(1, 3);
            Assert.Equal(new[] { "G1", "G2", "G3" }, deLa3.Select(g => g.IDENGRUP));
            Assert.Equal((1, 1, "De la 3"), (deLa3[0].CODIEMPR, deLa3[0].CODIGRUP, deLa3[0].DESCGRUP));
        }

        [Fact]
        public void CobradorObtenerListaDaTodos()
        {
            // PR_COBR has no company column, so the whole table is cleared.
            Ejecutar("DELETE FROM PR_COBR");
            Insertar("PR_COBR", new object[] { 1, "K1", "Juan" }, new object[] { 2, "K2", "Rosa" });

            var lista = new CobradorDbo().ObtenerLista().OrderBy(c => c.CODICOBR).ToList();

            Assert.Equal(new[] { (1, "K1", "Juan"), (2, "K2", "Rosa") }, lista.Select(c => (c.CODICOBR, c.IDENCOBR, c.DESCCOBR)));
        }

        [Fact]
        public void ServidorObtenerListaDaTodos()
        {
            // Details point at servers, so AD_PSDE is emptied before AD_PDAS.
            Ejecutar("DELETE FROM AD_PSDE; DELETE FROM AD_PDAS");
            // The server code is left for the database to assign; the test only checks that it is
            // positive.
            Insertar("AD_PDAS (DESCSERV, DIRRSERV, ESTASERV, SITISERV)", new object[] { "Principal", "10.1.1.1", "A", "Sede" });

            Servidor servidor = Assert.Single(new ServidorDbo().ObtenerLista());

            Assert.True(servidor.codigoInterno > 0);
            // The column list is not in tuple order: ESTASERV "A" must land in Estado and SITISERV
            // "Sede" in Sitio.
            Assert.Equal(("Principal", "10.1.1.1", "Sede", "A"), (servidor.Descripcion, servidor.Direccion, servidor.Sitio, servidor.Estado));
        }

        [Fact]
        public void ProcesoServidorDetalleGuardaLeeUnidoYElimina()
        {
            Ejecutar("DELETE FROM AD_PSDE; DELETE FROM AD_PDAS; DELETE FROM GE_SUCU WHERE CODISUCU = 11; DELETE FROM PR_CARA WHERE CODICARA = 21; DELETE FROM PR_GRUP WHERE CODIGRUP = 31; DELETE FROM PR_COBR WHERE CODICOBR = 41");
            Insertar("AD_PDAS (DESCSERV, DIRRSERV, ESTASERV, SITISERV)", new object[] { "Usado", "d1", "A", "s1" }, new object[] { "Libre", "d2", "A", "s2" });
            Insertar("GE_SUCU", new object[] { 1, 11, "S11", "Sucursal" });
            Insertar("PR_CARA", new object[] { 1, 11, 21, "C21", "Caracteristica" });
            // Group 31 hangs under characteristic 21, which hangs under branch 11.
            Insertar("PR_GRUP", new object[] { 1, 21, 31, "G31", "Grupo" });
            Insertar("PR_COBR", new object[] { 41, "K41", "Cobrador" });
            ServidorDbo servidores = new ServidorDbo();
            Servidor usado = servidores.ObtenerLista().Single(s => s.Descripcion == "Usado");
            ProcesoServidorDetalleDbo dbo = new ProcesoServidorDetalleDbo();

            // The entities carry only codes; identifiers such as "S11" are expected back from the
            // joined catalog rows.
            Assert.True(dbo.Guardar(new ProcesoServidorDetalle { servidor = usado, sucursal = new Sucursal(1, 11, "", ""), caracteristica = new Caracteristica(1, 11, 21, "", ""), grupo = new Grupo(1, 31, "", ""), cobrador = new Cobrador(41, "", "") }));
            // Default entities have codes 0, which are expected to be stored as NULL in all four
            // columns, as the count below checks.
            Assert.True(dbo.Guardar(new ProcesoServidorDetalle { servidor = usado, sucursal = new Sucursal(), caracteristica = new Caracteristica(), grupo = new Grupo(), cobrador = new Cobrador() }));

            // Ordering by CODIPSDE puts the first saved detail first.
            var lista = dbo.ObtenerLista().OrderBy(d => d.CODIPSDE).ToList();
            Assert.Equal(2, lista.Count);
            ProcesoServidorDetalle completo = lista[0], vacio = lista[1];
            Assert.Equal((usado.codigoInterno, "Usado", "d1"), (completo.servidor.codigoInterno, completo.servidor.Descripcion, completo.servidor.Direccion));
            Assert.Equal((11, "S11"), (completo.sucursal.CODISUCU, completo.sucursal.IDENSUCU));
            Assert.Equal((21, 11, "C21"), (completo.caracteristica.CODICARA, completo.caracteristica.CODISUCU, completo.caracteristica.IDENCARA));
            Assert.Equal((31, "G31"), (completo.grupo.CODIGRUP, completo.grupo.IDENGRUP));
            Assert.Equal((41, "K41"), (completo.cobrador.CODICOBR, completo.cobrador.IDENCOBR));
            // The count is 1L because PostgreSQL's COUNT is bigint, which stubs/SqlServer sends as
            // an 8-byte integer, so the value comes back as a long.
            Assert.Equal(1L, Ejecutar("SELECT COUNT(*) FROM AD_PSDE WHERE CODISUCU IS NULL AND CODICARA IS NULL AND CODIGRUP IS NULL AND CODICOBR IS NULL"));
            // Read back, the empty detail gives codes 0 and a null, not empty, branch identifier.
            Assert.Equal((0, null, 0, 0, 0), (vacio.sucursal.CODISUCU, vacio.sucursal.IDENSUCU, vacio.caracteristica.CODICARA, vacio.grupo.CODIGRUP, vacio.cobrador.CODICOBR));

            // EliminarServidores is expected to drop "Libre", which no detail uses, and keep
            // "Usado".
            Assert.True(dbo.EliminarServidores());
            Assert.Equal(new[] { "Usado" }, servidores.ObtenerLista().Select(s => s.Descripcion));
            Assert.True(dbo.Eliminar());
            Assert.Empty(dbo.ObtenerLista());
        }

        [Fact]
        public void OrigenBaseDeDatosGuardaActualizaLeeYElimina()
        {
            OrigenBaseDeDatosDbo dbo = new OrigenBaseDeDatosDbo();
            Assert.True(dbo.Eliminar());

            Assert.True(dbo.GuardarActualizar(new OrigenBaseDeDatos { empresaCodigo = 1, nombreBaseDeDatos = "B1", nombreServidor = "S1", nombreEmpresa = "Norte", empresaPrincipal = true }));
            // A second GuardarActualizar for company 1 overwrites that row instead of adding one,
            // as the reads below show.
            Assert.True(dbo.GuardarActualizar(new OrigenBaseDeDatos { empresaCodigo = 1, nombreBaseDeDatos = "B1b", nombreServidor = "S1b", nombreEmpresa = "Norte SA", empresaPrincipal = false }));
            Assert.True(dbo.Guardar(new OrigenBaseDeDatos { empresaCodigo = 2, nombreBaseDeDatos = "B2", nombreServidor = "S2", nombreEmpresa = "Sur", empresaPrincipal = true }));

            OrigenBaseDeDatos norte = dbo.ObtenerOrigenPorEmpresa(1);
            Assert.Equal(("B1b", "S1b", "Norte SA", false), (norte.nombreBaseDeDatos, norte.nombreServidor, norte.nombreEmpresa, norte.empresaPrincipal));
            Assert.Equal(new[] { 1, 2 }, dbo.ObtenerOrigen().Select(o => o.empresaCodigo).OrderBy(c => c));
            OrigenBaseDeDatos principal = dbo.ObtenerOrigenPrincipal();
            // Company 2 is the principal because company 1's flag was updated to false.
            Assert.Equal((2, true), (principal.empresaCodigo, principal.empresaPrincipal));

            Assert.True(dbo.Eliminar());
            Assert.Empty(dbo.ObtenerOrigen());
        }
    }
}
