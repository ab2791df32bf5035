namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Una fila de configuracion de AD_DEFE.
    /// </summary>
    public class ConfiguracionDefecto
    {
        public int codigoInterno { get; set; }
        public int empresaCodigo { get; set; }
        public string indice { get; set; }
        public string valor { get; set; }
        public string seccion { get; set; }
    }
}
