namespace Evveto.FrameWork.Entidad
{
    /// <summary>
    /// Datos para formar la cadena de conexion a SQL Server.
    /// </summary>
    public class Conexion
    {
        public string servidor { get; set; }
        public string baseDeDatos { get; set; }
        public string usuario { get; set; }
        public string password { get; set; }
        public bool seguridadIntegrada { get; set; }
    }
}
