namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Configuracion de una empresa; cada propiedad marcada con ClasePropiedad es una fila de AD_DEFE.
    /// </summary>
    public class Configuracion
    {
        public int empresaCodigo { get; set; }

        [ClasePropiedad(PropiedadNombre = "empresaUsuario", PropiedadSeccion = "Usuario", GuardarDatos = true, ObtenerDatos = true)]
        public int empresaUsuario { get; set; }
    }
}
