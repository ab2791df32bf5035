namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Origen de base de datos de una empresa (AD_PDAF).
    /// </summary>
    public class OrigenBaseDeDatos
    {
        public int empresaCodigo { get; set; }
        public string nombreBaseDeDatos { get; set; }
        public string nombreEmpresa { get; set; }
        public string nombreServidor { get; set; }
        public bool empresaPrincipal { get; set; }
    }
}
