/*
 * Holds one PR_COBR row, a collector with a code, identifier and description; unlike the other
 * catalogs, it carries no company code.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Cobrador de PR_COBR.
    /// </summary>
    public class Cobrador
    {
        public int CODICOBR { get; set; }
        public string IDENCOBR { get; set; }
        public string DESCCOBR { get; set; }

        public Cobrador()
        {
        }

        public Cobrador(int CODICOBR, string IDENCOBR, string DESCCOBR)
        {
            this.CODICOBR = CODICOBR;
            this.IDENCOBR = IDENCOBR;
            this.DESCCOBR = DESCCOBR;
        }
    }
}
