// Stand-in for SQL Server, for running the library where no SQL Server can be had. It speaks the
// part of TDS that Microsoft.Data.SqlClient uses for the library's calls (PRELOGIN without TLS,
// LOGIN7, SQL_BATCH, sp_executesql RPC) and hands each statement on to PostgreSQL through Npgsql.
// Settings (environment): TDS_HOST and TDS_PORT where it listens (127.0.0.1, 14330), PG_HOST and
// PG_PORT of the PostgreSQL server (127.0.0.1, 54330).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Npgsql;

static string Ajuste(string nombre, string defecto) => Environment.GetEnvironmentVariable(nombre) ?? defecto;

var escucha = new TcpListener(IPAddress.Parse(Ajuste("TDS_HOST", "127.0.0.1")), int.Parse(Ajuste("TDS_PORT", "14330")));
escucha.Start();
Console.WriteLine("TDS en " + escucha.LocalEndpoint);
while (true)
{
    TcpClient cliente = await escucha.AcceptTcpClientAsync();
    _ = Task.Run(() => new Sesion(cliente, Ajuste("PG_HOST", "127.0.0.1"), int.Parse(Ajuste("PG_PORT", "54330"))).Atender());
}

/// <summary>
/// One client connection: its TDS messages in, and one PostgreSQL connection behind it.
/// </summary>
class Sesion
{
    const byte Resultado = 0x04;
    const ushort DoneMas = 0x01, DoneError = 0x02, DoneCuenta = 0x10, DoneAtencion = 0x20;
    // SQL_Latin1_General_CP1_CI_AS
    static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    readonly TcpClient cliente;
    readonly string pgHost;
    readonly int pgPuerto;
    NetworkStream red;
    NpgsqlConnection pg;
    int tamanoPaquete = 4096;

    int PorPaquete => tamanoPaquete - 8;

    public Sesion(TcpClient cliente, string pgHost, int pgPuerto)
    {
        this.cliente = cliente;
        this.pgHost = pgHost;
        this.pgPuerto = pgPuerto;
    }

    public void Atender()
    {
        try
        {
            using (cliente)
            {
                red = cliente.GetStream();
                byte[] datos = LeerMensaje(out byte tipo);
                if (tipo != 0x12)
                    return;
                // Unlike SQL Server, which encrypts at least the login packet, this stub answers
                // that encryption is not supported, so LOGIN7 arrives unencrypted.
                Enviar(RespuestaPrelogin());
                datos = LeerMensaje(out tipo);
                if (tipo != 0x10 || !Login(datos))
                    return;
                while (true)
                {
                    datos = LeerMensaje(out tipo);
                    if (tipo == 0x01)
                        Ejecutar(Encoding.Unicode.GetString(datos.AsSpan(LeerInt(datos, 0))), new List<(string, object)>(), false);
                    else if (tipo == 0x03)
                        Rpc(datos);
                    else if (tipo == 0x06)
                        Enviar(Fichas(w => Done(w, 0xFD, DoneAtencion, 0, 0)));
                    else
                        Enviar(Fichas(w => { Error(w, 50000, 16, "Tipo de mensaje TDS no soportado: " + tipo); Done(w, 0xFD, DoneError, 0, 0); }));
                }
            }
        }
        catch (IOException)
        {
            // The client has gone.
        }
        finally
        {
            pg?.Dispose();
        }
    }

    /// <summary>
    /// Reads packets up to the one with the end-of-message bit.
    /// </summary>
    byte[] LeerMensaje(out byte tipo)
    {
        var mensaje = new MemoryStream();
        byte[] cabecera = new byte[8];
        do
        {
            red.ReadExactly(cabecera);
            tipo = cabecera[0];
            byte[] cuerpo = new byte[BinaryPrimitives.ReadUInt16BigEndian(cabecera.AsSpan(2)) - 8];
            red.ReadExactly(cuerpo);
            mensaje.Write(cuerpo);
        } while ((cabecera[1] & 0x01) == 0);
        return mensaje.ToArray();
    }

    /// <summary>
    /// Sends a tabular result, cut into packets of the size agreed at login.
    /// </summary>
    void Enviar(byte[] datos)
    {
        int desde = 0;
        byte numero = 1;
        do
        {
            int n = Math.Min(PorPaquete, datos.Length - desde);
            bool ultimo = desde + n == datos.Length;
            byte[] cabecera = { Resultado, (byte)(ultimo ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, numero++, 0 };
            red.Write(cabecera);
            red.Write(datos, desde, n);
            desde += n;
        } while (desde < datos.Length);
    }

    static byte[] RespuestaPrelogin()
    {
        // VERSION (16.0.1000.0) at 11, ENCRYPTION at 17: NOT_SUP, so no TLS follows.
        return new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0x03, 0xE8, 0, 0, 0x02 };
    }

    bool Login(byte[] d)
    {
        int paquete = LeerInt(d, 8);
        string usuario = Texto(d, LeerUShort(d, 40), LeerUShort(d, 42) * 2);
        string baseDeDatos = Texto(d, LeerUShort(d, 68), LeerUShort(d, 70) * 2);
        byte[] clave = new byte[LeerUShort(d, 46) * 2];
        for (int i = 0; i < clave.Length; i++)
        {
            int b = d[LeerUShort(d, 44) + i] ^ 0xA5;
            clave[i] = (byte)((b << 4 | b >> 4) & 0xFF);
        }

        try
        {
            // No login of its own is checked: the user, the unscrambled password and the database
            // go to PostgreSQL, and a refusal there becomes error 18456.
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder
            {
                Host = pgHost,
                Port = pgPuerto,
                Username = usuario,
                Password = Encoding.Unicode.GetString(clave),
                Database = baseDeDatos
            }.ConnectionString);
            pg.Open();
        }
        catch (Exception)
        {
            Enviar(Fichas(w => { Error(w, 18456, 14, "Login failed for user '" + usuario + "'."); Done(w, 0xFD, DoneError, 0, 0); }));
            return false;
        }

        if (paquete >= 512)
            tamanoPaquete = paquete;
        Enviar(Fichas(w =>
        {
            Ficha(w, 0xE3, c => { c.Write((byte)1); BVarChar(c, baseDeDatos); BVarChar(c, baseDeDatos); });
            Ficha(w, 0xE3, c => { c.Write((byte)7); c.Write((byte)5); c.Write(Intercalacion); c.Write((byte)0); });
            Ficha(w, 0xE3, c => { c.Write((byte)4); BVarChar(c, tamanoPaquete.ToString()); BVarChar(c, "4096"); });
            // LOGINACK reports a fixed TDS version and server version, whatever PostgreSQL runs,
            // where SQL Server reports its own.
            Ficha(w, 0xAD, c =>
            {
                c.Write((byte)1);
                c.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(c, "Microsoft SQL Server");
                c.Write(new byte[] { 16, 0, 0x03, 0xE8 });
            });
            Done(w, 0xFD, 0, 0, 0);
        }));
        return true;
    }

    /// <summary>
    /// sp_executesql: @stmt, @params, then each named value.
    /// </summary>
    void Rpc(byte[] d)
    {
        int p = LeerInt(d, 0);
        int nombre = LeerUShort(d, p);
        p += 2;
        bool spExecuteSql = nombre == 0xFFFF ? LeerUShort(d, p) == 10 : Texto(d, p, nombre * 2).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase);
        p += (nombre == 0xFFFF ? 2 : nombre * 2) + 2;

        var valores = new List<(string, object)>();
        try
        {
            // Only sp_executesql is run; SQL Server runs any procedure called by RPC, while here
            // any other procedure gets error 50000.
            if (!spExecuteSql)
                throw new NotSupportedException("Solo se atiende sp_executesql");
            while (p < d.Length)
            {
                int largo = d[p++];
                string nombreParametro = Texto(d, p, largo * 2).TrimStart('@');
                p += largo * 2 + 1;
                valores.Add((nombreParametro, LeerValor(d, ref p)));
            }
        }
        catch (Exception e)
        {
            Enviar(Fichas(w => { Error(w, 50000, 16, e.Message); Done(w, 0xFE, DoneError, 0, 0); }));
            return;
        }
        Ejecutar((string)valores[0].Item2, valores.GetRange(2, valores.Count - 2), true);
    }

    /// <summary>
    /// Reads TYPE_INFO and the value of an RPC parameter: INTN, BITN (as 0 or 1), NVARCHAR and
    /// NVARCHAR(MAX); null for a NULL.
    /// </summary>
    static object LeerValor(byte[] d, ref int p)
    {
        byte tipo = d[p++];
        if (tipo == 0x26 || tipo == 0x68)
        {
            int n = d[++p];
            p += 1 + n;
            if (n == 0)
                return null;
            if (tipo == 0x68)
                return d[p - 1] != 0 ? 1 : 0;
            return n switch
            {
                8 => BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(p - 8)),
                4 => BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p - 4)),
                2 => BinaryPrimitives.ReadInt16LittleEndian(d.AsSpan(p - 2)),
                _ => (object)d[p - 1]
            };
        }
        // Only INTN, BITN and NVARCHAR parameters are read; a datetime, decimal or other typed
        // parameter that SQL Server accepts is refused here.
        if (tipo != 0xE7)
            throw new NotSupportedException("Tipo de parametro TDS no soportado: 0x" + tipo.ToString("X2"));

        int maximo = LeerUShort(d, p);
        p += 2 + Intercalacion.Length;
        if (maximo != 0xFFFF)
        {
            int n = LeerUShort(d, p);
            p += 2;
            if (n == 0xFFFF)
                return null;
            p += n;
            return Texto(d, p - n, n);
        }

        ulong total = BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan(p));
        p += 8;
        if (total == ulong.MaxValue)
            return null;
        var texto = new MemoryStream();
        for (int trozo = LeerInt(d, p); trozo != 0; trozo = LeerInt(d, p))
        {
            texto.Write(d, p + 4, trozo);
            p += 4 + trozo;
        }
        p += 4;
        return Encoding.Unicode.GetString(texto.ToArray());
    }

    /// <summary>
    /// Runs the statement on PostgreSQL and answers with its results, the rows affected, or an
    /// ERROR token that SqlClient raises as SqlException.
    /// </summary>
    void Ejecutar(string sql, List<(string, object)> parametros, bool rpc)
    {
        byte fin = rpc ? (byte)0xFF : (byte)0xFD;
        var salida = new MemoryStream();
        var w = new BinaryWriter(salida);
        try
        {
            // The text runs as PostgreSQL SQL, so T-SQL that PostgreSQL lacks fails here, though
            // SQL Server would run it.
            using var comando = new NpgsqlCommand(sql, pg);
            foreach (var (nombre, valor) in parametros)
                comando.Parameters.AddWithValue(nombre, valor ?? DBNull.Value);

            bool conFilas = false;
            int afectadas;
            using (NpgsqlDataReader lector = comando.ExecuteReader())
            {
                do
                {
                    if (lector.FieldCount == 0)
                        continue;
                    conFilas = true;
                    EscribirColumnas(w, lector);
                    long filas = 0;
                    for (; lector.Read(); filas++)
                        EscribirFila(w, lector);
                    Done(w, fin, DoneMas | DoneCuenta, 0xC1, filas);
                } while (lector.NextResult());
                lector.Close();
                afectadas = lector.RecordsAffected;
            }

            bool cuenta = !conFilas && afectadas >= 0;
            if (rpc)
            {
                if (cuenta)
                    Done(w, 0xFF, DoneMas | DoneCuenta, 0, afectadas);
                w.Write((byte)0x79);
                w.Write(0);
                Done(w, 0xFE, 0, 0, 0);
            }
            else
                Done(w, 0xFD, cuenta ? DoneCuenta : (ushort)0, 0, Math.Max(afectadas, 0));
        }
        catch (Exception e)
        {
            // Every failure becomes error 50000, class 16, with PostgreSQL's message, where SQL
            // Server gives each error its own number.
            Error(w, 50000, 16, e is PostgresException pe ? pe.MessageText : e.Message);
            Done(w, rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0);
        }
        Enviar(salida.ToArray());
    }

    /// <summary>
    /// COLMETADATA: integers as INTN, booleans as BITN, all else as NVARCHAR(MAX).
    /// </summary>
    static void EscribirColumnas(BinaryWriter w, NpgsqlDataReader lector)
    {
        w.Write((byte)0x81);
        w.Write((ushort)lector.FieldCount);
        for (int i = 0; i < lector.FieldCount; i++)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            int entero = Entero(lector.GetFieldType(i));
            if (entero > 0)
            {
                w.Write((byte)0x26);
                w.Write((byte)entero);
            }
            else if (lector.GetFieldType(i) == typeof(bool))
            {
                w.Write((byte)0x68);
                w.Write((byte)1);
            }
            else
            {
                // Any column that is not an integer or a boolean, dates and decimals included, is
                // described as NVARCHAR(MAX) and sent as invariant-culture text, where SQL Server
                // sends its real type.
                w.Write((byte)0xE7);
                w.Write((ushort)0xFFFF);
                w.Write(Intercalacion);
            }
            BVarChar(w, lector.GetName(i));
        }
    }

    void EscribirFila(BinaryWriter w, NpgsqlDataReader lector)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < lector.FieldCount; i++)
        {
            object valor = lector.GetValue(i);
            int entero = Entero(lector.GetFieldType(i));
            bool nulo = valor is DBNull;
            if (entero > 0 || lector.GetFieldType(i) == typeof(bool))
            {
                w.Write((byte)(nulo ? 0 : Math.Max(entero, 1)));
                if (nulo)
                    continue;
                if (entero == 8)
                    w.Write(Convert.ToInt64(valor));
                else if (entero == 4)
                    w.Write(Convert.ToInt32(valor));
                else if (entero == 2)
                    w.Write(Convert.ToInt16(valor));
                else
                    w.Write((bool)valor ? (byte)1 : (byte)0);
            }
            else if (nulo)
                w.Write(ulong.MaxValue);
            else
            {
                byte[] texto = Encoding.Unicode.GetBytes(Convert.ToString(valor, CultureInfo.InvariantCulture));
                w.Write((ulong)texto.Length);
                // SqlClient misreads a chunk that runs over a packet's end: each chunk stops there.
                for (int desde = 0, trozo; desde < texto.Length; desde += trozo)
                {
                    trozo = Math.Min(texto.Length - desde, PorPaquete - (int)((w.BaseStream.Position + 4) % PorPaquete));
                    w.Write(trozo);
                    w.Write(texto, desde, trozo);
                }
                w.Write(0);
            }
        }
    }

    static int Entero(Type tipo) => tipo == typeof(long) ? 8 : tipo == typeof(int) ? 4 : tipo == typeof(short) ? 2 : 0;

    static byte[] Fichas(Action<BinaryWriter> escribir)
    {
        var salida = new MemoryStream();
        escribir(new BinaryWriter(salida));
        return salida.ToArray();
    }

    /// <summary>
    /// A token with a USHORT length before its body.
    /// </summary>
    static void Ficha(BinaryWriter w, byte tipo, Action<BinaryWriter> cuerpo)
    {
        byte[] datos = Fichas(cuerpo);
        w.Write(tipo);
        w.Write((ushort)datos.Length);
        w.Write(datos);
    }

    static void Error(BinaryWriter w, int numero, byte clase, string mensaje)
    {
        Ficha(w, 0xAA, c =>
        {
            c.Write(numero);
            c.Write((byte)1);
            c.Write(clase);
            c.Write((ushort)mensaje.Length);
            c.Write(Encoding.Unicode.GetBytes(mensaje));
            BVarChar(c, "");
            BVarChar(c, "");
            c.Write(1);
        });
    }

    static void Done(BinaryWriter w, byte tipo, ushort estado, ushort comando, long filas)
    {
        w.Write(tipo);
        w.Write(estado);
        w.Write(comando);
        w.Write(filas);
    }

    static void BVarChar(BinaryWriter w, string texto)
    {
        w.Write((byte)texto.Length);
        w.Write(Encoding.Unicode.GetBytes(texto));
    }

    static string Texto(byte[] d, int desde, int bytes) => Encoding.Unicode.GetString(d, desde, bytes);

    static int LeerUShort(byte[] d, int p) => BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));

    static int LeerInt(byte[] d, int p) => BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p));
}
