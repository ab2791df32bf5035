/*
 * Holds one PR_GRUP row, a group of a company; unlike Caracteristica with its branch code, it
 * keeps no code for the characteristic the group belongs to.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Grupo de PR_GRUP.
    /// </summary>
    public class Grupo
    {
        public int CODIEMPR { get; set; }
        public int CODIGRUP { get; set; }
        public string IDENGRUP { get; set; }
        public string DESCGRUP { get; set; }

        public Grupo()
        {
        }

        public Grupo(int CODIEMPR, int CODIGRUP, string IDENGRUP, string DESCGRUP)
        {
            this.CODIEMPR = CODIEMPR;
            this.CODIGRUP = CODIGRUP;
            this.IDENGRUP = IDENGRUP;
            this.DESCGRUP = DESCGRUP;
        }
    }
}
