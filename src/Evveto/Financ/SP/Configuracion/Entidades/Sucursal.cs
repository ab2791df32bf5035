/*
 * Holds one GE_SUCU row, a branch of a company; its fields and constructor follow the table's
 * column order as the tests insert it: company, branch code, identifier, description.
 */
namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Sucursal de GE_SUCU.
    /// </summary>
    public class Sucursal
    {
        public int CODIEMPR { get; set; }
        public int CODISUCU { get; set; }
        public string IDENSUCU { get; set; }
        public string DESCSUCU { get; set; }

        public Sucursal()
        {
        }

        public Sucursal(int CODIEMPR, int CODISUCU, string IDENSUCU, string DESCSUCU)
        {
            this.CODIEMPR = CODIEMPR;
            this.CODISUCU = CODISUCU;
            this.IDENSUCU = IDENSUCU;
            this.DESCSUCU = DESCSUCU;
        }
    }
}
