/*
 * Holds the code, identifier and name of one AD_EMPR company.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Empresa de AD_EMPR.
    /// </summary>
    public class Empresa
    {
        public int empresaCodigo { get; set; }
        public string identificador { get; set; }
        public string nombre { get; set; }
    }
}
