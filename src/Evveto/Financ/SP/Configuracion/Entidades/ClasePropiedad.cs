using System;

namespace Evveto.Financ.SP.Configuracion.Entidades
{
    /// <summary>
    /// Marca una propiedad de Configuracion que se guarda y se lee como fila de AD_DEFE.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ClasePropiedad : Attribute
    {
        public string PropiedadNombre { get; set; }
        public string PropiedadSeccion { get; set; }
        public bool GuardarDatos { get; set; }
        public bool ObtenerDatos { get; set; }
    }
}
