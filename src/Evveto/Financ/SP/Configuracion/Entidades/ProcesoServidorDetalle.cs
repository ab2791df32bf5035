namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Detalle de AD_PSDE: el servidor con la sucursal, caracteristica, grupo y cobrador que atiende.
    /// </summary>
    public class ProcesoServidorDetalle
    {
        public int CODIPSDE { get; set; }
        public Servidor servidor { get; set; }
        public Sucursal sucursal { get; set; }
        public Caracteristica caracteristica { get; set; }
        public Grupo grupo { get; set; }
        public Cobrador cobrador { get; set; }
    }
}
