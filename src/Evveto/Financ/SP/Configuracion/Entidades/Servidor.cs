/*
 * Holds one AD_PDAS server row; codigoInterno is the key the database assigns and that details
 * refer to, while DESCSERV, DIRRSERV, SITISERV and ESTASERV fill Descripcion, Direccion, Sitio and
 * Estado in the tests.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Servidor de AD_PDAS.
    /// </summary>
    public class Servidor
    {
        public int codigoInterno { get; set; }
        public string Descripcion { get; set; }
        public string Direccion { get; set; }
        public string Sitio { get; set; }
        public string Estado { get; set; }

        public Servidor()
        {
        }

        public Servidor(int codigoInterno, string Descripcion, string Direccion, string Sitio, string Estado)
        {
            this.codigoInterno = codigoInterno;
            this.Descripcion = Descripcion;
            this.Direccion = Direccion;
            this.Sitio = Sitio;
            this.Estado = Estado;
        }
    }
}
