/*
 * Holds one SE_USUA user; the example takes a null indentificador, not a null object, as a refused
 * login.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Usuario de SE_USUA.
    /// </summary>
    public class Usuario
    {
        public int usuarioCodigo { get; set; }
        public string indentificador { get; set; }
        public string nombre { get; set; }
        public string clave { get; set; }
        public int empresaCodigo { get; set; }
    }
}
