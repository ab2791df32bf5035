/*
 * Moves the properties of an Entidades.Configuracion to and from AD_DEFE, one row per property, by
 * reflection. A property takes part only if it carries a ClasePropiedad attribute. Its
 * PropiedadNombre becomes the row's INDICE, and its GuardarDatos and ObtenerDatos flags decide
 * whether it is written, read or both. Registrar turns each value into text and passes it to
 * ConfiguracionDefectoDbo.Guardar, which decides between insert and update. ObtenerConfiguracion
 * does one lookup per readable property and converts the stored text back to the property's type.
 * Any failure comes out as a plain Exception with the same message and the original as the inner
 * exception.
 */
using System;
using Evveto.Financ.SP.Configuracion.Entidades;
using System.Reflection;

namespace Evveto.Financ.SP.Configuracion.Infraestructura.Dbo
{
    /// <summary>
    /// Maneja todas las tablas Configuracion.
    /// </summary>
    public class ConfiguracionDbo : IDisposable
    {
        /// <summary>
        /// Created in the constructor and used only by Registrar; ObtenerConfiguracion creates a
        /// fresh ConfiguracionDefectoDbo for each property.
        /// </summary>
        private ConfiguracionDefectoDbo objDbo;

        /// <summary>
        /// Only drops the reference; there is no connection or other resource held here to release.
        /// </summary>
        public void Dispose()
        {
            if (objDbo != null)
                objDbo = null;
        }
        public ConfiguracionDbo()
        {
            objDbo = new ConfiguracionDefectoDbo();
        }

        /// <summary>
        /// Saves every property marked with ClasePropiedad whose GuardarDatos is set and whose value
        /// is not null. Each one becomes a single row keyed by company and PropiedadNombre, in the
        /// section PropiedadSeccion.
        /// </summary>
        public bool Registrar(Entidades.Configuracion configuracion)
        {
            try
            {
                Type elementType = configuracion.GetType();

                // Every public property is checked, and a property with several ClasePropiedad
                // attributes is saved once per attribute.
                foreach (PropertyInfo miembro in elementType.GetProperties())
                {
                    object valor = miembro.GetValue(configuracion, null);
                    Attribute[] atributos = Attribute.GetCustomAttributes(miembro);
                    foreach (Attribute atributo in atributos)
                    {
                        if (atributo is Entidades.ClasePropiedad)
                        {
                            Entidades.ClasePropiedad x = (Entidades.ClasePropiedad)atributo;
                            // A null value is skipped, so the row already stored for that setting
                            // is left as it was.
                            if (x.GuardarDatos && valor != null)
                            {
                                Entidades.ConfiguracionDefecto config = new Entidades.ConfiguracionDefecto();
                                config.empresaCodigo = configuracion.empresaCodigo;
                                config.indice = x.PropiedadNombre;
                                config.seccion = x.PropiedadSeccion;

                                Type t = valor.GetType();

                                // bool.ToString gives "True" or "False", and this stores it as "1"
                                // or "0". For example, true is saved as "1". A nullable bool that
                                // has a value is boxed as a plain bool, so it takes the same path.
                                if (t == typeof(bool))
                                    config.valor = valor.ToString().Equals("True", StringComparison.InvariantCultureIgnoreCase) ? "1" : "0";
                                else
                                    config.valor = valor.ToString();

                                // Each call does one lookup and then one insert or update, plus
                                // the copy to company 0. There is no transaction, so a failure
                                // partway leaves the earlier properties already saved.
                                objDbo.Guardar(config);
                            }
                        }
                    }
                }


                // The method never returns false; a failure surfaces as the exception below.
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        public Entidades.Configuracion ObtenerConfiguracion(int empresaCodigo)
        {
            try
            {
                //obtiene los valores de la tabla configuracion para la empresa en la entidad configuracion
                Entidades.Configuracion cfg = new Entidades.Configuracion();
                cfg.empresaCodigo = empresaCodigo;

                Type elementType = cfg.GetType();

                foreach (PropertyInfo miembro in elementType.GetProperties())
                {
                    Attribute[] atributos = Attribute.GetCustomAttributes(miembro);
                    foreach (Attribute atributo in atributos)
                    {
                        if (atributo is Entidades.ClasePropiedad)
                        {
                            Entidades.ClasePropiedad x = (Entidades.ClasePropiedad)atributo;
                            if (x.ObtenerDatos)
                            {
                                // A nullable property such as int? is converted to its underlying
                                // type, here int, because Convert.ChangeType cannot target a
                                // Nullable type directly.
                                Type nullType = Nullable.GetUnderlyingType(miembro.PropertyType) ??
                                           miembro.PropertyType;
                                object obj = null;
                                // There is one database query per readable property, and each uses
                                // a new ConfiguracionDefectoDbo.
                                Entidades.ConfiguracionDefecto c = new ConfiguracionDefectoDbo().ObtenerConfiguracion(empresaCodigo, x.PropiedadNombre);
                                // A stored "1" becomes true, and any other text becomes false. A
                                // missing row gives null, so the property takes its default.
                                if (nullType == typeof(bool))
                                {
                                    if (c.valor?.GetType() == typeof(String))
                                        obj = (c.valor == null) ? null : Convert.ChangeType((c.valor == "1") ? 1 : 0, nullType);
                                    else
                                        obj = (c.valor == null) ? null : Convert.ChangeType(c.valor, nullType);
                                }
                                else if (nullType == typeof(int))
                                {
                                    // Blank or whitespace-only text for an int property becomes 0
                                    // instead of failing in Convert.ChangeType. For example, "  "
                                    // gives 0 and "15" gives 15.
                                    if (c.valor != null && c.valor.Trim().Equals(""))
                                        obj = 0;
                                    else
                                        obj = (c.valor == null) ? null : Convert.ChangeType(c.valor, nullType);
                                }
                                else
                                    obj = (c.valor == null) ? null : Convert.ChangeType(c.valor, nullType);
                                miembro.SetValue(cfg, obj, null);
                            }
                        }
                    }
                }
                // empresaCodigo is always set on the result, even when no setting rows exist for
                // that company.
                return cfg;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }
    }
}
