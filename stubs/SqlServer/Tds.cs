// Tds.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// The TDS 7.4 side, as Mono's managed SqlClient speaks it: packets, PRELOGIN (no TLS), LOGIN7, SQL batches,
// RPC calls (sp_executesql and stored procedures), attention, and the reply tokens.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

/// <summary>An error as SQL Server reports it (ERROR token); the client throws SqlException.</summary>
public sealed class SqlError : Exception
{
    public readonly int Number;
    public readonly byte Class, State;
    public SqlError(string message, int number = 50000, byte @class = 16, byte state = 1) : base(message)
    { Number = number; Class = @class; State = state; }
}

/// <summary>One parameter of an RPC request, as the client sent it.</summary>
public sealed class RpcParam
{
    public int Ordinal;
    public string Name;       // exactly as sent, e.g. "@strOrderID " or "UserID"
    public bool Output;
    public SqlType Type;
    public object Value;
}

/// <summary>One reply's token stream. DONE tokens wait until the next token is known: all but the last get MORE.</summary>
public sealed class Reply
{
    public const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    public const ushort More = 0x01, Err = 0x02, Count = 0x10, Attention = 0x20;

    readonly MemoryStream ms = new();
    readonly BinaryWriter w;
    (byte Token, ushort Status, ushort Cmd, long Count)? pending;

    public Reply() => w = new BinaryWriter(ms);

    BinaryWriter Next()
    {
        if (pending is { } p)
        {
            w.Write(p.Token); w.Write((ushort)(p.Status | More)); w.Write(p.Cmd); w.Write(p.Count);
            pending = null;
        }
        return w;
    }

    public void Done(byte token, ushort status, ushort cmd = 0, long count = 0)
    {
        Next();
        pending = (token, status, cmd, count);
    }

    /// <summary>The reply's bytes, ending with a final DONE.</summary>
    public byte[] Finish()
    {
        if (pending == null) Done(DONE, 0);
        var p = pending.Value;
        w.Write(p.Token); w.Write(p.Status); w.Write(p.Cmd); w.Write(p.Count);
        return ms.ToArray();
    }

    static void BVarChar(BinaryWriter b, string s) { b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }
    static void BVarByte(BinaryWriter b, byte[] v) { b.Write((byte)v.Length); b.Write(v); }

    /// <summary>A token whose body starts with its USHORT length.</summary>
    void Sized(byte token, Action<BinaryWriter> body)
    {
        var buf = new MemoryStream();
        body(new BinaryWriter(buf));
        var x = Next();
        x.Write(token); x.Write((ushort)buf.Length); x.Write(buf.ToArray());
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        Sized(0xE3, b => { b.Write(type); BVarChar(b, newValue); BVarChar(b, oldValue); });

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue) =>
        Sized(0xE3, b => { b.Write(type); BVarByte(b, newValue); BVarByte(b, oldValue); });

    public void LoginAck() => Sized(0xAD, b =>
    {
        b.Write((byte)1);                              // interface: T-SQL
        b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        BVarChar(b, "Microsoft SQL Server");
        b.Write(new byte[] { 12, 0, 0x07, 0xD0 });     // 12.0.2000
    });

    public void Error(SqlError e, string procName = "") => Sized(0xAA, b =>
    {
        b.Write(e.Number); b.Write(e.State); b.Write(e.Class);
        b.Write((ushort)e.Message.Length); b.Write(Encoding.Unicode.GetBytes(e.Message));
        BVarChar(b, "SQLSTANDIN"); BVarChar(b, procName); b.Write(1);
    });

    public void Result(ResultSet rs)
    {
        var x = Next();
        x.Write((byte)0x81); x.Write((ushort)rs.Names.Count);
        for (int i = 0; i < rs.Names.Count; i++)
        {
            x.Write(0u); x.Write((ushort)0x0001);   // user type; flags: nullable
            rs.Types[i].WriteInfo(x);
            BVarChar(x, rs.Names[i]);
        }
        foreach (var row in rs.Rows)
        {
            x.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++) rs.Types[i].WriteValue(x, row[i]);
        }
    }

    public void ReturnStatus(int value) { var x = Next(); x.Write((byte)0x79); x.Write(value); }

    public void ReturnValue(RpcParam p, object value)
    {
        var x = Next();
        x.Write((byte)0xAC); x.Write((ushort)p.Ordinal); BVarChar(x, p.Name);
        x.Write((byte)0x01); x.Write(0u); x.Write((ushort)0x0001);
        p.Type.WriteInfo(x);
        p.Type.WriteValue(x, value);
    }
}

/// <summary>One client connection: reads requests, answers them.</summary>
public sealed class Session
{
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly Engine engine;
    readonly Scope scope = new();
    string loginDb;
    int packetSize = 4096;
    byte packetId;

    public Session(TcpClient client, Engine engine)
    {
        this.client = client; this.engine = engine;
        net = client.GetStream();
    }

    public void Run()
    {
        try
        {
            while (Read() is var (type, status, data))
            {
                // Only the current database goes back to the login's database. SQL Server's reset
                // on this flag also drops the session's temporary tables and restores its SET
                // options.
                if ((status & 0x08) != 0) scope.Database = loginDb;   // a pooled connection is reused: reset the session
                if (type == 0x12) { Send(Prelogin()); continue; }
                if (type == 0x10)
                {
                    var login = new Reply();
                    int size = Login(data, login);
                    Send(login.Finish());
                    packetSize = size;   // the client switches after LOGINACK
                    continue;
                }
                var reply = new Reply();
                try
                {
                    switch (type)
                    {
                        case 0x01:
                            string sql = Encoding.Unicode.GetString(data, Headers(data), data.Length - Headers(data));
                            // Every session's requests run one at a time under the engine's single
                            // lock, whereas SQL Server runs sessions side by side.
                            lock (engine.Lock) engine.RunBatch(scope, sql, new(), reply, Reply.DONE);
                            break;
                        case 0x03: lock (engine.Lock) Rpc(data, reply); break;
                        case 0x06: reply.Done(Reply.DONE, Reply.Attention); break;
                        default: return;
                    }
                }
                catch (Exception e)
                {
                    // The fresh Reply drops any result sets already built for this request, so the
                    // client sees only the error. SQL Server sends the results of the statements
                    // that ran before the error.
                    reply = new Reply();
                    reply.Error(Engine.ToSqlError(e));
                    reply.Done(Reply.DONE, Reply.Err);
                }
                Send(reply.Finish());
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("session: " + e); }
        finally { client.Close(); }
    }

    /// <summary>One whole message (its packets joined), or null when the client has gone.</summary>
    (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        byte[] header = new byte[8];
        byte type = 0, first = 0;
        for (bool start = true; ; start = false)
        {
            try { net.ReadExactly(header); } catch (EndOfStreamException) { return null; }
            if (start) { type = header[0]; first = header[1]; }
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            net.ReadExactly(body);
            data.Write(body);
            if ((header[1] & 0x01) != 0) return (type, first, data.ToArray());
        }
    }

    /// <summary>Sends a reply (packet type 4), in packets of the negotiated size.</summary>
    void Send(byte[] payload)
    {
        int chunk = packetSize - 8, offset = 0;
        do
        {
            int n = Math.Min(chunk, payload.Length - offset);
            bool last = offset + n >= payload.Length;
            byte[] packet = new byte[n + 8];
            packet[0] = 0x04; packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            // Every session sends the same SPID in bytes 4 and 5, where SQL Server puts each
            // session's own.
            packet[4] = 0; packet[5] = 0x33; packet[6] = ++packetId; packet[7] = 0;
            Array.Copy(payload, offset, packet, 8, n);
            net.Write(packet);
            offset += n;
        } while (offset < payload.Length);
    }

    static int Headers(byte[] data) => BitConverter.ToInt32(data, 0);   // ALL_HEADERS: its total length comes first

    static byte[] Prelogin()
    {
        // options VERSION, ENCRYPTION (2 = not supported: no TLS), INSTOPT, THREADID, MARS; then their data
        byte[][] values = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
        var ms = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int i = 0; i < values.Length; i++)
        {
            ms.Write(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)0, (byte)values[i].Length });
            offset += values[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var v in values) ms.Write(v);
        return ms.ToArray();
    }

    /// <summary>Answers LOGIN7; returns the packet size agreed for what follows.</summary>
    int Login(byte[] d, Reply reply)
    {
        // No user name or password is read or checked, so any login succeeds when its database
        // exists. SQL Server checks them and fails the login otherwise.
        int requested = BitConverter.ToInt32(d, 8);
        string db = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), 2 * BitConverter.ToUInt16(d, 70));
        loginDb = db == "" ? "CXTreasureDB" : engine.Catalog.Canonical(db);
        if (loginDb == null)
        {
            reply.Error(new SqlError($"Cannot open database \"{db}\" requested by the login. The login failed.", 4060, 11));
            reply.Done(Reply.DONE, Reply.Err);
            return packetSize;
        }
        scope.Database = loginDb;
        reply.EnvChange(1, loginDb, "master");
        reply.EnvChange(7, SqlType.DefaultCollation, Array.Empty<byte>());
        reply.LoginAck();
        int size = requested is >= 512 and <= 32767 ? requested : 4096;
        reply.EnvChange(4, size.ToString(), "4096");
        reply.Done(Reply.DONE, 0);
        return size;
    }

    void Rpc(byte[] d, Reply reply)
    {
        var ms = new MemoryStream(d, Headers(d), d.Length - Headers(d));
        var r = new BinaryReader(ms);
        ushort nameLength = r.ReadUInt16();
        // Of the procedures called by number, only sp_executesql is known here. SQL Server also
        // serves others, such as sp_prepare and sp_execute.
        string proc = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "sp_(unsupported id)")
            : Encoding.Unicode.GetString(r.ReadBytes(2 * nameLength));
        r.ReadUInt16();   // option flags
        var ps = new List<RpcParam>();
        // Parameters stop at a batch separator, and any RPC after it is not run. SQL Server runs
        // each RPC in the request.
        while (ms.Position < ms.Length && d[Headers(d) + ms.Position] is not (0x80 or 0xFF or 0xFE))   // not a batch separator
        {
            var p = new RpcParam { Ordinal = ps.Count, Name = Encoding.Unicode.GetString(r.ReadBytes(2 * r.ReadByte())) };
            p.Output = (r.ReadByte() & 0x01) != 0;
            p.Type = SqlType.ReadInfo(r);
            p.Value = p.Type.ReadValue(r);
            ps.Add(p);
        }
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var args = ps.Skip(2).ToDictionary(p => Engine.ParamKey(p.Name), p => p.Value);
            bool ok = engine.RunBatch(scope, (string)ps[0].Value, args, reply, Reply.DONEINPROC);
            reply.Done(Reply.DONEPROC, ok ? (ushort)0 : Reply.Err);
            return;
        }
        Procedures.Call(engine, scope, proc, ps, reply);
    }
}
