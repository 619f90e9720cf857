// The PostgreSQL side: databases, routine lookup and the light T-SQL rewrites.
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>One argument of a PostgreSQL routine; Mode is pg_proc's: i, o, b (inout), v (variadic), t (table column).</summary>
sealed record Arg(string Name, char Mode, string Type, bool HasDefault)
{
    public bool IsInput => Mode is 'i' or 'b' or 'v';
    public bool IsCursor => Type == "refcursor" && Mode is 'o' or 'b';
}

/// <summary>A PostgreSQL procedure (called with CALL) or function (SELECT * FROM).</summary>
sealed record Routine(string Name, bool IsProcedure, List<Arg> Args)
{
    /// <summary>Arguments that go into the call: for a function only its inputs.</summary>
    public IEnumerable<Arg> CallArgs => Args.Where(a => IsProcedure ? a.Mode != 't' : a.IsInput);
}

static class Pg
{
    static string baseConnectionString = "";
    static readonly HashSet<string> ready = [];
    static readonly object setupLock = new();

    public static void Init(string connectionString) => baseConnectionString = connectionString;

    public static NpgsqlConnection Open(string database)
    {
        var cs = new NpgsqlConnectionStringBuilder(baseConnectionString) { Database = database, CommandTimeout = 0 };
        var connection = new NpgsqlConnection(cs.ConnectionString);
        connection.Open();
        return connection;
    }

    /// <summary>Quotes an identifier for PostgreSQL (case preserved).</summary>
    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>Creates the database on first use and (once per run) installs the stand-in's helper routines.</summary>
    public static void EnsureDatabase(string database)
    {
        lock (setupLock)
        {
            if (ready.Contains(database)) return;
            using (var admin = Open("postgres"))
            {
                using var exists = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = $1", admin) { Parameters = { new() { Value = database } } };
                if (exists.ExecuteScalar() == null)
                {
                    using var create = new NpgsqlCommand($"CREATE DATABASE {Q(database)}", admin);
                    create.ExecuteNonQuery();
                }
            }
            using (var db = Open(database))
            using (var install = new NpgsqlCommand(MetaDataFunction, db))
                install.ExecuteNonQuery();
            ready.Add(database);
        }
    }

    /// <summary>Finds a visible routine by name (exact case first, then case-insensitively), or null.</summary>
    public static Routine? FindRoutine(NpgsqlConnection connection, NpgsqlTransaction? tx, string name)
    {
        const string sql = """
            SELECT p.proname, p.prokind = 'p', p.pronargdefaults, a.n,
                   coalesce(p.proargnames[a.n], ''), coalesce(p.proargmodes[a.n], 'i')::text,
                   format_type(coalesce(p.proallargtypes[a.n], p.proargtypes[a.n - 1]), NULL)
            FROM pg_proc p
            LEFT JOIN LATERAL generate_series(1, coalesce(array_length(p.proallargtypes, 1), p.pronargs)) AS a(n) ON true
            WHERE p.oid = (SELECT oid FROM pg_proc WHERE lower(proname) = lower($1) AND pg_function_is_visible(oid)
                           ORDER BY proname = $1 DESC, oid LIMIT 1)
            ORDER BY a.n
            """;
        using var cmd = new NpgsqlCommand(sql, connection, tx) { Parameters = { new() { Value = name } } };
        using var reader = cmd.ExecuteReader();
        Routine? routine = null;
        int defaults = 0;
        while (reader.Read())
        {
            routine ??= new Routine(reader.GetString(0), reader.GetBoolean(1), []);
            defaults = reader.GetInt16(2);
            if (!reader.IsDBNull(3))
                routine.Args.Add(new Arg(reader.GetString(4), reader.GetString(5)[0], reader.GetString(6), false));
        }
        if (routine == null) return null;
        // pg_proc counts defaults over the last input arguments
        var inputs = routine.Args.Where(a => a.IsInput).ToList();
        foreach (var a in inputs.Skip(inputs.Count - defaults))
            routine.Args[routine.Args.IndexOf(a)] = a with { HasDefault = true };
        return routine;
    }

    /// <summary>
    /// The helper routines each database gets. spUTL_GetProcedureMetaData(objname): the parameters of a routine as SQL Server would list them:
    /// name with '@', SQL Server type name, length (-1 = max), ordinal, scale, direction (0 in, 1 out, 2 in/out).
    /// Refcursor arguments (result sets) and "RETURN_VALUE" (the return status) are not parameters.
    /// </summary>
    const string MetaDataFunction = """
        CREATE OR REPLACE FUNCTION "spUTL_GetProcedureMetaData"(objname text)
        RETURNS TABLE ("PARAMETER_NAME" text, "TYPE_NAME" text, "LENGTH" int, "ORDINAL" int, "SCALE" int, "DIRECTION" int)
        LANGUAGE sql STABLE AS $fn$
          SELECT '@' || p.proargnames[a.n], coalesce(m.sqltype, 'nvarchar'), coalesce(m.len, -1), a.n, 0,
                 CASE coalesce(p.proargmodes[a.n], 'i') WHEN 'o' THEN 1 WHEN 'b' THEN 2 ELSE 0 END
          FROM pg_proc p
          CROSS JOIN LATERAL generate_series(1, coalesce(array_length(p.proallargtypes, 1), p.pronargs)) AS a(n)
          JOIN pg_type t ON t.oid = coalesce(p.proallargtypes[a.n], p.proargtypes[a.n - 1])
          LEFT JOIN (VALUES ('int4', 'int', 4), ('int8', 'bigint', 8), ('int2', 'smallint', 2),
                            ('float8', 'float', 8), ('float4', 'float', 8), ('numeric', 'float', 8),
                            ('bool', 'bit', 1), ('timestamp', 'datetime', 8), ('timestamptz', 'datetime', 8),
                            ('date', 'datetime', 8), ('varchar', 'nvarchar', 4000), ('bpchar', 'nvarchar', 4000),
                            ('bytea', 'varbinary', -1), ('uuid', 'uniqueidentifier', 16)) AS m(pgtype, sqltype, len)
                 ON m.pgtype = t.typname
          WHERE p.oid = (SELECT oid FROM pg_proc
                         WHERE lower(proname) = lower(btrim(regexp_replace(objname, '^\[?dbo\]?\.', '', 'i'), '[]'))
                           AND pg_function_is_visible(oid)
                         ORDER BY proname = objname DESC, oid LIMIT 1)
            AND t.typname <> 'refcursor'
            AND coalesce(p.proargnames[a.n], '') NOT IN ('', 'RETURN_VALUE')
            AND coalesce(p.proargmodes[a.n], 'i') <> 't'
            AND NOT (p.prokind <> 'p' AND p.proargmodes[a.n] = 'o')
          ORDER BY a.n
        $fn$;
        -- T-SQL's ISNULL and GETDATE(), which the program's SQL text uses
        CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
        CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
        """;
}

/// <summary>The few T-SQL to PostgreSQL rewrites applied to SQL text, outside quoted text.</summary>
static partial class TSql
{
    // literals and comments are kept as they are; the other alternatives are rewritten (TOP n by ToLimit)
    [GeneratedRegex("""
        (?<keep>'(?:[^']|'')*'|"(?:[^"]|"")*"|\$(?<tag>[A-Za-z_]\w*|)\$[\s\S]*?\$\k<tag>\$|--[^\n]*)
        |(?<drop>(?:\bwith\s*)?\(\s*nolock\s*\)|(?:\[dbo\]|\bdbo)\.)
        |(?<![\w\]\)"])\[(?<bracketed>[A-Za-z_][\w ]*)\]
        |\bselect\s+(?:distinct\s+)?(?<top>top\s+(?<n>\d+)\b)
        """, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace)]
    private static partial Regex Rewritable();

    [GeneratedRegex("""'(?:[^']|'')*'|@@?[A-Za-z_#$][\w#$@]*""")]
    private static partial Regex ParameterReference();

    /// <summary>Strips WITH (NOLOCK) and dbo., turns [name] into "name" and SELECT [DISTINCT] TOP n ... into SELECT ... LIMIT n.</summary>
    public static string ToPostgres(string sql) => ToLimit(Rewritable().Replace(sql, m =>
        m.Groups["keep"].Success || m.Groups["top"].Success ? m.Value : m.Groups["drop"].Success ? "" : Pg.Q(m.Groups["bracketed"].Value)));

    /// <summary>
    /// Each TOP n (last first, so that earlier positions stay) leaves its SELECT, and LIMIT n ends that statement: before the
    /// ')' that closes its subquery, a ';' or the end of the text.
    /// </summary>
    static string ToLimit(string sql)
    {
        foreach (Match m in Rewritable().Matches(sql).Where(m => m.Groups["top"].Success).Reverse())
        {
            var quoted = Rewritable().Matches(sql).Where(q => q.Groups["keep"].Success).ToDictionary(q => q.Index, q => q.Length); // text, comments
            int end = m.Index + m.Length, depth = 0;
            for (; end < sql.Length && !(depth == 0 && sql[end] is ')' or ';'); end++)
            {
                if (quoted.TryGetValue(end, out int length)) end += length - 1;
                else if (sql[end] == '(') depth++;
                else if (sql[end] == ')') depth--;
            }
            var top = m.Groups["top"];
            sql = sql[..top.Index] + sql[(top.Index + top.Length)..end] + " LIMIT " + m.Groups["n"].Value + sql[end..];
        }
        return sql;
    }

    /// <summary>
    /// A column name PostgreSQL folded to lower case, spelt as the client's SQL text spells it (whole word, case-insensitive): where
    /// it ends a select item (before ',', FROM, ';' or the end: the alias), else where it first stands; a name the text lacks stays.
    /// </summary>
    public static string Spelling(string name, string? text)
    {
        if (text == null || name != name.ToLowerInvariant()) return name;
        string word = @"(?<!\w)" + Regex.Escape(name) + @"(?!\w)";
        var spelt = Regex.Match(text, word + @"(?=\s*(?:,|\bfrom\b|;|$))", RegexOptions.IgnoreCase);
        if (!spelt.Success) spelt = Regex.Match(text, word, RegexOptions.IgnoreCase);
        return spelt.Success ? spelt.Value : name;
    }

    /// <summary>Replaces @name references to the given parameters with $1, $2, ... (for sp_executesql).</summary>
    public static string ToPositional(string sql, List<string> names) => ParameterReference().Replace(sql, m =>
    {
        int i = names.FindIndex(n => string.Equals(n, m.Value, StringComparison.OrdinalIgnoreCase));
        return i < 0 ? m.Value : "$" + (i + 1);
    });

    /// <summary>The bare routine name of an RPC: without [brackets] and a dbo. schema.</summary>
    public static string RoutineName(string name) => ToPostgres(name).Trim('"');
}
