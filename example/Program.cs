// The library's example: logs a user in and prints the user's company with its branches, features
// and groups.
using System;
using Evveto.FrameWork.Entidad;
using Evveto.Financ.SP.Configuracion.Entidades;
using Evveto.Financ.SP.Configuracion.Infraestructura;
using Evveto.Financ.SP.Configuracion.Infraestructura.Dbo;

// Four connection values come first, then the user's identifier and key; exit code 2 marks wrong
// usage, 1 a refused login or an ApplicationException, and 0 success.
if (args.Length != 6)
{
    Console.WriteLine("Uso: Ejemplo servidor baseDeDatos usuario password IDENUSUA CLAVUSUA");
    return 2;
}

Conexion conexion = new Conexion { servidor = args[0], baseDeDatos = args[1], usuario = args[2], password = args[3] };
try
{
    // A first call with no user prepares the connection for the login query; the second call, with
    // the user, comes before the company code is read from Global.
    Global.BuscaParametrosConexion(conexion, null);
    Usuario usuario = new UsuarioClienteDbo().ObtenerPorUsuarioClave(args[4], args[5]);
    // A refused login shows as a null identifier, so the lookup is expected to return an object
    // even then.
    if (usuario.indentificador == null)
    {
        Console.WriteLine("No se pudo entrar: usuario o clave incorrectos, o usuario inactivo.");
        return 1;
    }
    Global.BuscaParametrosConexion(conexion, usuario);

    int empresa = Global.empresaCodigoActual;
    Console.WriteLine("Usuario: " + usuario.nombre);
    Console.WriteLine("Empresa: " + new EmpresaDbo().ObtenerEmpresasFinanc(empresa, conexion).nombre);
    foreach (Sucursal sucursal in new SucursalDbo().ObtenerLista(empresa))
        Console.WriteLine("  Sucursal " + sucursal.IDENSUCU + ": " + sucursal.DESCSUCU);
    foreach (Caracteristica caracteristica in new CaracteristicaDbo().ObtenerLista(empresa))
        Console.WriteLine("  Caracteristica " + caracteristica.IDENCARA + ": " + caracteristica.DESCCARA);
    foreach (Grupo grupo in new GrupoDbo().ObtenerLista(empresa))
        Console.WriteLine("  Grupo " + grupo.IDENGRUP + ": " + grupo.DESCGRUP);
    return 0;
}
catch (ApplicationException ex)
{
    // ApplicationException is what BaseDbo wraps connection and SQL errors in; the inner message
    // carries their detail and may be absent.
    Console.WriteLine(ex.Message + ": " + ex.InnerException?.Message);
    return 1;
}
