using Evveto.FrameWork;
using Evveto.FrameWork.BaseDeDatos;
using Evveto.FrameWork.Entidad;
using Evveto.Financ.SP.Configuracion.Entidades;
using System;

namespace Evveto.Financ.SP.Configuracion.Infraestructura
{
    /// <summary>
    /// Holds the connection data and the logged-in user for the whole process. Every Dbo here reads
    /// conexionString from this class, so BuscaParametrosConexion must run before any query.
    /// </summary>
    public static class Global
    {

        static Usuario usuario;
        public const string key = "KEY_PLACEHOLDER";
        static int empresaCodigo;
        public static Conexion informacionConexion;
        private static string _conexionString;


        public static Usuario currentUsuer
        {
            get { return usuario; }
        }

        public static int empresaCodigoActual
        {
            get { return empresaCodigo; }
        }

        public static string conexionString
        {
            get { return _conexionString; }
        }

        /// <summary>
        /// Obtiene una cadena de conexion usando los datos de informacionConexion
        /// </summary>
        private static bool FormaStringConexion()
        {

            _conexionString = @"Data Source=@servidor;Initial Catalog=@baseDeDatos;Integrated Security=@seguridadIntegrada;User ID=@usuario;Password=@password;Encrypt=False";

            _conexionString = _conexionString.Replace("@servidor", informacionConexion.servidor);
            _conexionString = _conexionString.Replace("@baseDeDatos", informacionConexion.baseDeDatos);
            _conexionString = _conexionString.Replace("@usuario", informacionConexion.usuario);
            _conexionString = _conexionString.Replace("@password", informacionConexion.password);

            // The seguridadIntegrada flag decides the Integrated Security value, written as
            // "true" or "false".
            if (informacionConexion.seguridadIntegrada)
                _conexionString = _conexionString.Replace("@seguridadIntegrada", "true");
            else
                _conexionString = _conexionString.Replace("@seguridadIntegrada", "false");

            // Pasa la conexion definida aqui a la BaseDbo que se utilizara en las consultas a la DB
            BaseDbo.conexionString = _conexionString;
            return true;
        }
        /// <summary>
        /// Guarda los parametros de conexion y el usuario recibidos
        /// </summary>
        public static bool BuscaParametrosConexion(Conexion conexion, Usuario usuarioLogin)
        {
            // Obtiene los datos de la conexion
            informacionConexion = conexion;
            // Transforma los parametros en una clase String de conexion que se utilizara para conectar a SQL Server
            FormaStringConexion();
            usuario = usuarioLogin;
            // With a null user the stored user becomes null, but empresaCodigoActual keeps the
            // company code it had before.
            if (usuarioLogin != null)
                empresaCodigo = usuarioLogin.empresaCodigo;

            return true;
        }
    }
}
