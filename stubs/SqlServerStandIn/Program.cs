// SqlServerStandIn: a stand-in for Microsoft SQL Server, for development and tests only.
// It speaks enough of the TDS protocol (7.4, SQL login, no encryption) for System.Data.SqlClient
// and hands every call on to PostgreSQL:
//   - the login's Initial Catalog is a PostgreSQL database of the same name (created when missing);
//   - a stored procedure call (RPC) @A, @B... becomes CALL "name"("A" => $1, "B" => $2, ...) for a
//     PostgreSQL procedure, in one transaction: its OUT/INOUT arguments are the output parameters, each
//     OUT refcursor argument is a result set (in argument order) and an OUT argument "RETURN_VALUE" is
//     the return status; a PostgreSQL function is called as SELECT * FROM "name"(...), one result set;
//   - SQL text (batches, sp_executesql) runs with light rewrites (no WITH (NOLOCK), no dbo., [x] -> "x",
//     SELECT TOP n -> LIMIT n); its result columns keep the spelling the text gives them;
//   - PostgreSQL errors come back as SQL Server errors (number 50000, severity 16).
// Usage: SqlServerStandIn [--port 51433] [--pg "Host=127.0.0.1;Port=55432;Username=postgres"]
using System.Net;
using System.Net.Sockets;
using Npgsql;
using SqlServerStandIn;

int port = 51433;
string pg = "Host=127.0.0.1;Port=55432;Username=postgres";
for (int i = 0; i < args.Length; i += 2)
{
    if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[i + 1]);
    else if (args[i] == "--pg" && i + 1 < args.Length) pg = args[i + 1];
    else { Console.Error.WriteLine("usage: SqlServerStandIn [--port N] [--pg NPGSQL-CONNECTION-STRING]"); return 2; }
}

Pg.Init(pg);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Log.Write($"listening on 127.0.0.1:{port}, PostgreSQL {pg}");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
}

static class Log
{
    public static void Write(string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");
}

/// <summary>A SQL Server error raised by the stand-in itself.</summary>
sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number => number;
}

/// <summary>One RPC parameter as the client sent it; Status bit 0x01 = output, 0x02 = use the default.</summary>
sealed record Param(string Name, byte Status, TdsType Type, object? Value)
{
    public bool IsOutput => (Status & 0x01) != 0;
    public bool IsDefault => (Status & 0x02) != 0;
    public string Bare => Name.TrimStart('@');
}

/// <summary>One client connection and its PostgreSQL connection.</summary>
sealed class Session(TcpClient client)
{
    const string SavePoint = "standin_call";
    readonly TdsPipe pipe = new(client.GetStream());
    NpgsqlConnection? pg;
    NpgsqlTransaction? clientTx; // a transaction begun by the client (TransactionManager request)
    long clientTxId;
    string database = "";

    Buf Out => pipe.Out;

    public void Run()
    {
        try
        {
            using (client)
                while (pipe.Read() is var (type, data))
                {
                    Handle(type, new Rd(data));
                    pipe.Flush(endOfMessage: true);
                }
        }
        catch (IOException) { } // the client went away
        catch (Exception e) { Log.Write($"session failed: {e}"); }
        finally { clientTx?.Dispose(); pg?.Dispose(); }
    }

    void Handle(byte type, Rd r)
    {
        try
        {
            switch (type)
            {
                case 0x12: PreLogin(); break;
                case 0x10: Login(r); break;
                case 0x01: r.SkipAllHeaders(); Batch(r.Rest()); break;
                case 0x03: r.SkipAllHeaders(); Rpc(r); break;
                case 0x0E: r.SkipAllHeaders(); TransactionRequest(r); break;
                case 0x06: Out.DoneToken(Tokens.Done, Tokens.Attention); break; // nothing runs in between: just acknowledge
                default: throw new SqlError(50000, $"TDS message type 0x{type:X2} is not supported by the stand-in.");
            }
        }
        catch (Exception e) when (e is not IOException)
        {
            Out.Error(e is SqlError s ? s.Number : 50000, ErrorText(e)).DoneToken(Tokens.Done, Tokens.Failed);
        }
    }

    static string ErrorText(Exception e) => e is PostgresException p ? p.MessageText : e.Message;

    void PreLogin()
    {
        // options: VERSION (6 bytes), ENCRYPTION = not supported, INSTOPT, MARS = off; offsets from the payload start
        var options = new (byte Token, byte[] Data)[] { (0, [16, 0, 0, 1, 0, 0]), (1, [0x02]), (2, [0]), (4, [0]) };
        int offset = options.Length * 5 + 1;
        var data = new Buf();
        foreach (var (token, bytes) in options)
        {
            Out.U8(token).U8(offset >> 8).U8(offset).U8(0).U8(bytes.Length);
            data.Bytes(bytes);
            offset += bytes.Length;
        }
        Out.U8(0xFF).Append(data);
    }

    void Login(Rd r)
    {
        var d = r.Data;
        string Field(int at) => System.Text.Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), 2 * BitConverter.ToUInt16(d, at + 2));
        int packetSize = BitConverter.ToInt32(d, 8);
        database = Field(68) is "" or "master" ? "postgres" : Field(68);
        try
        {
            Pg.EnsureDatabase(database);
            pg = Pg.Open(database);
        }
        catch (Exception e)
        {
            Log.Write($"login to {database} failed: {e.Message}");
            Out.Error(4060, $"Cannot open database \"{database}\" requested by the login. {ErrorText(e)}", severity: 11)
               .DoneToken(Tokens.Done, Tokens.Failed);
            return;
        }
        Log.Write($"login {Field(40)} to {database} (app {Field(48)}, packet size {packetSize})");
        Out.EnvChange(1, database, "master")
           .EnvChange(7, TdsType.Collation, [])
           .LoginAck()
           .EnvChange(4, packetSize.ToString(), pipe.PacketSize.ToString())
           .DoneToken(Tokens.Done, 0);
        pipe.Flush(endOfMessage: true);
        pipe.PacketSize = packetSize;
    }

    NpgsqlConnection Connection => pg is { State: System.Data.ConnectionState.Open } ? pg : Reopen();

    NpgsqlConnection Reopen()
    {
        if (pg == null) throw new SqlError(50000, "Not logged in.");
        pg.Dispose();
        clientTx = null;
        return pg = Pg.Open(database);
    }

    /// <summary>
    /// Runs work in a transaction: the client's one (guarded by a savepoint) or, with ownTx, a new one.
    /// On failure it rolls back, writes the ERROR token and returns false.
    /// </summary>
    bool Guarded(bool ownTx, string procName, Action<NpgsqlConnection, NpgsqlTransaction?> work)
    {
        var connection = Connection;
        var tx = clientTx ?? (ownTx ? connection.BeginTransaction() : null);
        try
        {
            clientTx?.Save(SavePoint);
            work(connection, tx);
            if (clientTx != null) clientTx.Release(SavePoint);
            else tx?.Commit();
            return true;
        }
        catch (Exception e) when (e is not IOException)
        {
            try { if (clientTx != null) clientTx.Rollback(SavePoint); else tx?.Rollback(); } catch (Exception) { }
            Log.Write($"{(procName == "" ? "batch" : procName)} failed: {ErrorText(e)}");
            Out.Error(e is SqlError s ? s.Number : 50000, ErrorText(e), procName);
            return false;
        }
        finally
        {
            if (tx != clientTx) tx?.Dispose();
        }
    }

    void Batch(string text)
    {
        int affected = -1;
        bool ok = Guarded(false, "", (c, tx) => affected = RunText(c, tx, text, TSql.ToPostgres(text), [], Tokens.Done));
        Out.DoneToken(Tokens.Done, !ok ? Tokens.Failed : affected >= 0 ? Tokens.Count : 0, Math.Max(affected, 0));
    }

    /// <summary>Runs SQL text (sql, rewritten from the client's text), sending each result set; returns the rows changed by non-queries (-1 for none).</summary>
    int RunText(NpgsqlConnection c, NpgsqlTransaction? tx, string text, string sql, List<object?> values, byte doneToken)
    {
        using var cmd = new NpgsqlCommand(sql, c, tx);
        foreach (var v in values) cmd.Parameters.Add(new NpgsqlParameter { Value = v ?? DBNull.Value });
        using var reader = cmd.ExecuteReader();
        do
        {
            if (reader.FieldCount > 0) SendRows(reader, doneToken, text);
        } while (reader.NextResult());
        return reader.RecordsAffected;
    }

    /// <summary>Sends a result set; with the client's SQL text, a column name PostgreSQL folded takes the text's spelling.</summary>
    void SendRows(NpgsqlDataReader reader, byte doneToken, string? text = null)
    {
        var types = new TdsType[reader.FieldCount];
        var names = new string[reader.FieldCount];
        for (int i = 0; i < types.Length; i++) (types[i], names[i]) = (TdsType.For(reader.GetFieldType(i)), TSql.Spelling(reader.GetName(i), text));
        Out.ColMetadata(names, types);
        var values = new object[types.Length];
        long rows = 0;
        while (reader.Read())
        {
            reader.GetValues(values);
            var row = new Buf().U8(0xD1);
            for (int i = 0; i < types.Length; i++) types[i].WriteValue(row, values[i]);
            Out.Append(row);
            rows++;
            pipe.Flush(endOfMessage: false);
        }
        Out.DoneToken(doneToken, Tokens.More | Tokens.Count, rows, curCmd: 0xC1); // 0xC1: SELECT
    }

    void Rpc(Rd r)
    {
        var calls = new List<(string Name, List<Param> Params)>();
        while (!r.End)
        {
            int nameLength = r.U16();
            string name = nameLength != 0xFFFF ? r.Chars(nameLength) : r.U16() switch { 10 => "sp_executesql", var id => $"(procedure id {id})" };
            r.U16(); // option flags
            var ps = new List<Param>();
            while (!r.End && r.Peek is not (0x80 or 0xFF or 0xFE))
            {
                string paramName = r.BVarChar();
                byte status = r.U8();
                var type = TdsType.ReadInfo(r);
                ps.Add(new Param(paramName, status, type, type.ReadValue(r)));
            }
            calls.Add((name, ps));
            if (!r.End) r.U8(); // batch separator
        }
        for (int i = 0; i < calls.Count; i++)
        {
            var (name, ps) = calls[i];
            bool ok = Guarded(true, name, (c, tx) =>
            {
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) ExecuteSql(c, tx, ps);
                else Call(c, tx!, name, ps);
            });
            Out.DoneToken(Tokens.DoneProc, (ok ? 0 : Tokens.Failed) | (i < calls.Count - 1 ? Tokens.More : 0));
        }
    }

    void Call(NpgsqlConnection c, NpgsqlTransaction tx, string name, List<Param> ps)
    {
        var routine = Pg.FindRoutine(c, tx, TSql.RoutineName(name))
            ?? throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        var callArgs = routine.CallArgs.ToList();
        foreach (var p in ps.Where(p => !callArgs.Any(a => Same(a.Name, p.Bare))))
            throw new SqlError(8145, $"{p.Name} is not a parameter for procedure {name}.");

        using var cmd = new NpgsqlCommand { Connection = c, Transaction = tx };
        var args = new List<string>();
        foreach (var a in callArgs)
        {
            // DEFAULT (a parameter without a value) means the routine's default, or NULL for an output parameter
            var p = ps.FirstOrDefault(p => Same(a.Name, p.Bare));
            if (p != null && !(p.IsDefault && (a.HasDefault || !p.IsOutput)))
            {
                cmd.Parameters.Add(new NpgsqlParameter { Value = p.IsDefault ? DBNull.Value : p.Value ?? DBNull.Value });
                args.Add($"{Pg.Q(a.Name)} => ${cmd.Parameters.Count}::{a.Type}");
            }
            else if (!a.IsInput) args.Add($"{Pg.Q(a.Name)} => NULL"); // OUT arguments a procedure call must name
            else if (!a.HasDefault)
                throw new SqlError(201, $"Procedure or function '{name}' expects parameter '@{a.Name}', which was not supplied.");
        }

        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (routine.IsProcedure)
        {
            cmd.CommandText = $"CALL {Pg.Q(routine.Name)}({string.Join(", ", args)})";
            using (var reader = cmd.ExecuteReader())
                if (reader.Read())
                    for (int i = 0; i < reader.FieldCount; i++) outputs[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            foreach (var cursor in routine.Args.Where(a => a.IsCursor))
                if (outputs.GetValueOrDefault(cursor.Name) is string portal)
                {
                    using var fetch = new NpgsqlCommand($"FETCH ALL FROM {Pg.Q(portal)}", c, tx);
                    using var reader = fetch.ExecuteReader();
                    SendRows(reader, Tokens.DoneInProc);
                }
        }
        else
        {
            cmd.CommandText = $"SELECT * FROM {Pg.Q(routine.Name)}({string.Join(", ", args)})";
            using var reader = cmd.ExecuteReader();
            SendRows(reader, Tokens.DoneInProc);
        }
        Out.ReturnStatus(outputs.GetValueOrDefault("RETURN_VALUE") is { } status ? Convert.ToInt32(status) : 0);
        SendOutputs(ps, outputs);
    }

    /// <summary>sp_executesql: @stmt, @params (the declarations), then the values; @names become $1, $2, ...</summary>
    void ExecuteSql(NpgsqlConnection c, NpgsqlTransaction? tx, List<Param> ps)
    {
        if (ps.Count == 0 || ps[0].Value is not string statement) throw new SqlError(50000, "sp_executesql needs a statement.");
        var values = ps.Skip(2).ToList();
        var sql = TSql.ToPostgres(TSql.ToPositional(statement, values.Select(p => p.Name).ToList()));
        RunText(c, tx, statement, sql, values.Select(p => p.Value).ToList(), Tokens.DoneInProc);
        Out.ReturnStatus(0);
        SendOutputs(ps, []);
    }

    /// <summary>A RETURNVALUE token per output parameter, named exactly as the client sent it.</summary>
    void SendOutputs(List<Param> ps, Dictionary<string, object?> outputs)
    {
        for (int i = 0; i < ps.Count; i++)
            if (ps[i].IsOutput)
                Out.ReturnValue(i, ps[i].Name, ps[i].Type, outputs.TryGetValue(ps[i].Bare, out var v) ? v : ps[i].Value);
    }

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>BEGIN / COMMIT / ROLLBACK sent by SqlConnection.BeginTransaction and SqlTransaction.</summary>
    void TransactionRequest(Rd r)
    {
        int request = r.U16();
        switch (request)
        {
            case 5: // begin
                Begin();
                break;
            case 7 or 8: // commit, rollback; optionally beginning a new transaction
                r.BVarChar();
                bool beginNew = !r.End && (r.U8() & 0x01) != 0;
                if (clientTx != null)
                {
                    if (request == 7) clientTx.Commit(); else clientTx.Rollback();
                    clientTx.Dispose();
                    clientTx = null;
                }
                Out.EnvChange(request == 7 ? 9 : 10, [], BitConverter.GetBytes(clientTxId));
                if (beginNew) Begin();
                break;
            default:
                throw new SqlError(50000, $"Transaction request {request} is not supported by the stand-in.");
        }
        Out.DoneToken(Tokens.Done, 0);

        void Begin()
        {
            clientTx = Connection.BeginTransaction();
            Out.EnvChange(8, BitConverter.GetBytes(++clientTxId), []);
        }
    }
}
