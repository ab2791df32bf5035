/*
 * Holds one PR_CARA row: a feature of a company tied to a branch by CODISUCU, which the tests set
 * to 0 or NULL for features shared by all branches. The empty constructor leaves codes 0 and texts
 * null.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Caracteristica de PR_CARA.
    /// </summary>
    public class Caracteristica
    {
        public int CODIEMPR { get; set; }
        public int CODISUCU { get; set; }
        public int CODICARA { get; set; }
        public string IDENCARA { get; set; }
        public string DESCCARA { get; set; }

        public Caracteristica()
        {
        }

        public Caracteristica(int CODIEMPR, int CODISUCU, int CODICARA, string IDENCARA, string DESCCARA)
        {
            this.CODIEMPR = CODIEMPR;
            this.CODISUCU = CODISUCU;
            this.CODICARA = CODICARA;
            this.IDENCARA = IDENCARA;
            this.DESCCARA = DESCCARA;
        }
    }
}
