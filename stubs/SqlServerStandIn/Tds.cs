// TDS wire format: packets, little-endian readers/writers, tokens and data types.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads values from one reassembled TDS message.</summary>
sealed class Rd(byte[] data)
{
    int pos;

    public byte[] Data => data;
    public bool End => pos >= data.Length;
    public byte Peek => data[pos];
    public byte U8() => data[pos++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos)); pos += 2; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos)); pos += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(pos)); pos += 8; return v; }
    public byte[] Bytes(int n) { var b = data.AsSpan(pos, n).ToArray(); pos += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Bytes(2 * n));
    public string BVarChar() => Chars(U8());
    public string Rest() => Encoding.Unicode.GetString(Bytes(data.Length - pos));

    /// <summary>Skips the ALL_HEADERS block that starts SQLBatch, RPC and transaction requests.</summary>
    public void SkipAllHeaders() => pos += (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(pos));
}

/// <summary>A growable little-endian byte buffer with fluent writers.</summary>
sealed class Buf
{
    public readonly MemoryStream M = new();

    public Buf U8(int v) { M.WriteByte((byte)v); return this; }
    public Buf U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); return Bytes(s); }
    public Buf I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); return Bytes(s); }
    public Buf U64(ulong v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteUInt64LittleEndian(s, v); return Bytes(s); }
    public Buf Bytes(ReadOnlySpan<byte> b) { M.Write(b); return this; }
    public Buf Append(Buf b) => Bytes(b.M.GetBuffer().AsSpan(0, (int)b.M.Length));
    public Buf BVarByte(byte[] b) => U8(b.Length).Bytes(b);
    public Buf BVarChar(string s) { s = s.Length > 255 ? s[..255] : s; return U8(s.Length).Bytes(Encoding.Unicode.GetBytes(s)); }
    public Buf UsVarChar(string s) { s = s.Length > 4000 ? s[..4000] : s; return U16(s.Length).Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>Writes a token whose body is preceded by its 2-byte length.</summary>
    public Buf Token16(byte token, Action<Buf> body) { var b = new Buf(); body(b); return U8(token).U16((int)b.M.Length).Append(b); }
}

/// <summary>Reads whole messages from the client and sends replies split into packets.</summary>
sealed class TdsPipe(Stream net)
{
    public int PacketSize = 4096;
    public readonly Buf Out = new();
    byte packetId;

    public (byte Type, byte[] Data)? Read()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!ReadExact(header)) return null;
            var chunk = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!ReadExact(chunk)) return null;
            body.Write(chunk);
            if ((header[1] & 0x01) != 0) return (header[0], body.ToArray()); // end of message
        }
    }

    bool ReadExact(byte[] b)
    {
        for (int n = 0, got; n < b.Length; n += got)
            if ((got = net.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    /// <summary>Sends every full packet of Out; with endOfMessage also the rest, marked as the last.</summary>
    public void Flush(bool endOfMessage)
    {
        var all = Out.M.GetBuffer();
        int len = (int)Out.M.Length, max = PacketSize - 8, off = 0;
        if (len == 0) return;
        for (; len - off > max; off += max) Send(all, off, max, false);
        if (endOfMessage) { Send(all, off, len - off, true); off = len; packetId = 0; }
        var tail = all.AsSpan(off, len - off).ToArray();
        Out.M.SetLength(0);
        Out.M.Write(tail);
        if (endOfMessage) net.Flush();
    }

    void Send(byte[] data, int off, int count, bool last)
    {
        // Every packet carries the same SPID, 0x0033, whatever the session, in this stub, unlike
        // SQL Server, which puts each session's own SPID in the header.
        var header = new byte[] { 0x04, (byte)(last ? 1 : 0), 0, 0, 0, 0x33, ++packetId, 0 };
        BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(2), (ushort)(count + 8));
        net.Write(header);
        net.Write(data, off, count);
    }
}

/// <summary>Token writers for the server's replies.</summary>
static class Tokens
{
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    public const int More = 0x01, Failed = 0x02, Count = 0x10, Attention = 0x20;
    public const string ServerName = "SqlServerStandIn";

    public static Buf DoneToken(this Buf o, byte token, int status, long rows = 0, int curCmd = 0)
        => o.U8(token).U16(status).U16(curCmd).U64((ulong)rows);

    public static Buf EnvChange(this Buf o, int type, string now, string old)
        => o.Token16(0xE3, b => b.U8(type).BVarChar(now).BVarChar(old));

    public static Buf EnvChange(this Buf o, int type, byte[] now, byte[] old)
        => o.Token16(0xE3, b => b.U8(type).BVarByte(now).BVarByte(old));

    /// <summary>
    /// Every error gets state 1 and line number 1 in this stub, unlike SQL Server, which reports
    /// the error's real state and the line of the batch or procedure that raised it.
    /// </summary>
    public static Buf Error(this Buf o, int number, string message, string proc = "", int severity = 16)
        => o.Token16(0xAA, b => b.I32(number).U8(1).U8(severity).UsVarChar(message).BVarChar(ServerName).BVarChar(proc).I32(1));

    public static Buf LoginAck(this Buf o) // interface SQL, TDS 7.4, program name and version 16.0.1.0
        => o.Token16(0xAD, b => b.U8(1).Bytes([0x74, 0x00, 0x00, 0x04]).BVarChar(ServerName).Bytes([16, 0, 0, 1]));

    public static Buf ColMetadata(this Buf o, string[] names, TdsType[] types)
    {
        o.U8(0x81).U16(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            // Every column gets user type 0 and is marked nullable in this stub, whereas SQL
            // Server reports each column's real nullability.
            o.I32(0).U16(0x0001); // user type, flags: nullable
            types[i].WriteInfo(o);
            o.BVarChar(names[i]);
        }
        return o;
    }

    public static Buf ReturnStatus(this Buf o, int value) => o.U8(0x79).I32(value);

    public static Buf ReturnValue(this Buf o, int ordinal, string name, TdsType type, object? value)
    {
        var b = new Buf().U8(0xAC).U16(ordinal).BVarChar(name).U8(0x01).I32(0).U16(0x0001);
        type.WriteInfo(b);
        type.WriteValue(b, value); // may throw on a bad conversion: nothing is written then
        return o.Append(b);
    }
}

/// <summary>A TDS data type (TYPE_INFO) with its value codec; Len is the byte length or max length.</summary>
sealed record TdsType(byte Code, int Len = 0, byte Prec = 0, byte Scale = 0)
{
    public const byte Guid = 0x24, IntN = 0x26, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DtoN = 0x2B,
        BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimN = 0x6F,
        VarBinary = 0xA5, VarChar = 0xA7, Binary = 0xAD, Char = 0xAF, NVarChar = 0xE7, NChar = 0xEF;

    /// <summary>SQL_Latin1_General_CP1_CI_AS, the collation announced at login and used for all text.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252)!;
    static readonly DateTime Epoch1900 = new(1900, 1, 1);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    bool UShortLen => Code is VarBinary or VarChar or Binary or Char or NVarChar or NChar;
    bool HasCollation => Code is VarChar or Char or NVarChar or NChar;
    bool Plp => UShortLen && Len == 0xFFFF;

    /// <summary>The column type sent for a PostgreSQL value of the given .NET type.</summary>
    public static TdsType For(Type clr) => Type.GetTypeCode(clr) switch
    {
        TypeCode.Byte or TypeCode.SByte or TypeCode.Int16 => new(IntN, 2),
        TypeCode.Int32 => new(IntN, 4),
        TypeCode.Int64 => new(IntN, 8),
        TypeCode.Single or TypeCode.Double or TypeCode.Decimal => new(FltN, 8),
        TypeCode.Boolean => new(BitN, 1),
        TypeCode.DateTime => new(DateTimN, 8),
        _ when clr == typeof(DateOnly) => new(DateTimN, 8),
        _ when clr == typeof(System.Guid) => new(Guid, 16),
        _ when clr == typeof(byte[]) => new(VarBinary, 0xFFFF),
        _ => new(NVarChar, 0xFFFF),
    };

    public static TdsType ReadInfo(Rd r)
    {
        var code = r.U8();
        switch (code)
        {
            case IntN or BitN or FltN or MoneyN or DateTimN or Guid: return new(code, r.U8());
            case DecimalN or NumericN: return new(code, r.U8(), r.U8(), r.U8());
            case DateN: return new(code);
            case TimeN or DateTime2N or DtoN: return new(code, Scale: r.U8());
        }
        var type = new TdsType(code, r.U16());
        // Any type outside the short list handled above throws here, including text, ntext, image,
        // xml, sql_variant and table-valued parameters, though SQL Server accepts them as RPC
        // parameters.
        if (!type.UShortLen) throw new NotSupportedException($"TDS type 0x{code:X2} is not supported by the stand-in.");
        if (type.HasCollation) r.Bytes(5);
        return type;
    }

    public void WriteInfo(Buf o)
    {
        o.U8(Code);
        switch (Code)
        {
            case DecimalN or NumericN: o.U8(Len).U8(Prec).U8(Scale); break;
            case DateN: break;
            case TimeN or DateTime2N or DtoN: o.U8(Scale); break;
            default:
                if (!UShortLen) o.U8(Len);
                else if (HasCollation) o.U16(Len).Bytes(Collation);
                else o.U16(Len);
                break;
        }
    }

    public object? ReadValue(Rd r)
    {
        if (Plp)
        {
            if (r.U64() == ulong.MaxValue) return null;
            var all = new MemoryStream();
            for (uint n; (n = r.U32()) != 0;) all.Write(r.Bytes((int)n));
            return Decode(all.ToArray());
        }
        int len = UShortLen ? r.U16() : r.U8();
        if (UShortLen ? len == 0xFFFF : len == 0) return null;
        return Decode(r.Bytes(len));
    }

    public void WriteValue(Buf o, object? value)
    {
        var b = value is null or DBNull ? null : Encode(value);
        if (Plp)
        {
            if (b == null) { o.U64(ulong.MaxValue); return; }
            o.U64((ulong)b.Length);
            if (b.Length > 0) o.I32(b.Length).Bytes(b);
            o.I32(0);
        }
        else if (UShortLen)
        {
            if (b == null) { o.U16(0xFFFF); return; }
            if (b.Length > Len) b = b[..Len];
            o.U16(b.Length).Bytes(b);
        }
        else if (b == null) o.U8(0);
        else o.U8(b.Length).Bytes(b);
    }

    /// <summary>
    /// A datetimeoffset is read with its offset bytes ignored and set to zero, so only the UTC
    /// instant survives, whereas SQL Server keeps the offset the client sent.
    /// </summary>
    object Decode(byte[] b) => Code switch
    {
        IntN => b.Length switch { 1 => (short)b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) },
        BitN => b[0] != 0,
        FltN => b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b),
        MoneyN => (b.Length == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
        DateTimN => b.Length == 4
            ? Epoch1900.AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
            : Epoch1900.AddDays(BitConverter.ToInt32(b)).AddTicks((BitConverter.ToUInt32(b, 4) * 10_000_000L + 150) / 300),
        DecimalN or NumericN => DecodeDecimal(b),
        Guid => new Guid(b),
        DateN => DecodeDate(b, 0),
        TimeN => new TimeSpan(DecodeTime(b, b.Length)),
        DateTime2N => DecodeDate(b, b.Length - 3).AddTicks(DecodeTime(b, b.Length - 3)),
        DtoN => new DateTimeOffset(DecodeDate(b, b.Length - 5).AddTicks(DecodeTime(b, b.Length - 5)), TimeSpan.Zero),
        NVarChar or NChar => Encoding.Unicode.GetString(b),
        VarChar or Char => Ansi.GetString(b),
        _ => b,
    };

    byte[] Encode(object v) => Code switch
    {
        IntN => Len switch { 1 => [Convert.ToByte(v, Inv)], 2 => BitConverter.GetBytes(Convert.ToInt16(v, Inv)), 4 => BitConverter.GetBytes(Convert.ToInt32(v, Inv)), _ => BitConverter.GetBytes(Convert.ToInt64(v, Inv)) },
        BitN => [(byte)(Convert.ToBoolean(v, Inv) ? 1 : 0)],
        FltN => Len == 4 ? BitConverter.GetBytes(Convert.ToSingle(v, Inv)) : BitConverter.GetBytes(Convert.ToDouble(v, Inv)),
        MoneyN => EncodeMoney((long)Math.Round(Convert.ToDecimal(v, Inv) * 10000m)),
        DateTimN => EncodeDateTime(ToDateTime(v)),
        DecimalN or NumericN => EncodeDecimal(Convert.ToDecimal(v, Inv)),
        Guid => (v is System.Guid g ? g : System.Guid.Parse(Str(v))).ToByteArray(),
        DateN => EncodeDate(ToDateTime(v)),
        TimeN => EncodeTime(v is TimeSpan t ? t.Ticks : ToDateTime(v).TimeOfDay.Ticks),
        DateTime2N => [.. EncodeTime(ToDateTime(v).TimeOfDay.Ticks), .. EncodeDate(ToDateTime(v))],
        DtoN => [.. EncodeTime(ToDateTime(v).TimeOfDay.Ticks), .. EncodeDate(ToDateTime(v)), 0, 0],
        NVarChar or NChar => Encoding.Unicode.GetBytes(Str(v)),
        VarChar or Char => Ansi.GetBytes(Str(v)),
        _ => v as byte[] ?? Encoding.Unicode.GetBytes(Str(v)),
    };

    /// <summary>Text form of a PostgreSQL value sent as nvarchar.</summary>
    public static string Str(object v) => v switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv),
        DateOnly d => d.ToString("yyyy-MM-dd", Inv),
        TimeOnly t => t.ToString("HH:mm:ss.FFFFFFF", Inv),
        Array a when v is not byte[] => "{" + string.Join(",", a.Cast<object?>().Select(x => x is null ? "NULL" : Str(x))) + "}",
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString() ?? "",
    };

    static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d,
        DateTimeOffset o => o.UtcDateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        _ => Convert.ToDateTime(v, Inv),
    };

    static byte[] EncodeMoney(long x) => [.. BitConverter.GetBytes((int)(x >> 32)), .. BitConverter.GetBytes((uint)x)];

    static byte[] EncodeDateTime(DateTime d)
    {
        int days = (d.Date - Epoch1900).Days;
        long ticks300 = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / 10_000_000);
        if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
        return [.. BitConverter.GetBytes(days), .. BitConverter.GetBytes((uint)ticks300)];
    }

    static DateTime DecodeDate(byte[] b, int at) => DateTime.MinValue.AddDays(b[at] | b[at + 1] << 8 | b[at + 2] << 16);
    static byte[] EncodeDate(DateTime d) { int days = (d.Date - DateTime.MinValue).Days; return [(byte)days, (byte)(days >> 8), (byte)(days >> 16)]; }

    // time: an unsigned integer of 3 to 5 bytes counting 10^-scale seconds
    long DecodeTime(byte[] b, int count)
    {
        long units = 0;
        for (int i = count - 1; i >= 0; i--) units = units << 8 | b[i];
        return units * (long)Math.Pow(10, 7 - Scale);
    }

    byte[] EncodeTime(long ticks)
    {
        long units = ticks / (long)Math.Pow(10, 7 - Scale);
        var bytes = BitConverter.GetBytes(units);
        return bytes[..(Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5)];
    }

    // decimal: a sign byte (1 = positive) then the unsigned integer value * 10^scale
    decimal DecodeDecimal(byte[] b)
    {
        var digits = new BigInteger(b.AsSpan(1), isUnsigned: true).ToString().PadLeft(Scale + 1, '0');
        var value = decimal.Parse(digits.Insert(digits.Length - Scale, "."), Inv);
        return b[0] == 1 ? value : -value;
    }

    byte[] EncodeDecimal(decimal d)
    {
        var unscaled = BigInteger.Parse(Math.Abs(d).ToString("F" + Scale, Inv).Replace(".", ""), Inv);
        var magnitude = new byte[Len - 1];
        unscaled.ToByteArray(isUnsigned: true).CopyTo(magnitude, 0);
        return [(byte)(d < 0 ? 0 : 1), .. magnitude];
    }
}
