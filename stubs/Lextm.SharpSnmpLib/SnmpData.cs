// Stand-in for the Lextm.SharpSnmpLib package (not served here): the SNMP data types the SNMP
// processor reads.
namespace Lextm.SharpSnmpLib;

/// <summary>
/// Members are numbered from zero here, while the library's members carry the BER tag values
/// (Integer32 is 2, Counter32 is 0x41), so casts to a number differ. IPAddress and Opaque are not
/// defined.
/// </summary>
public enum SnmpType
{
    Integer32,
    OctetString,
    Null,
    ObjectIdentifier,
    Counter32,
    Gauge32,
    TimeTicks,
    Counter64,
    NoSuchObject,
    NoSuchInstance,
    EndOfMibView
}

public enum VersionCode
{
    V1 = 0,
    V2 = 1,
    V3 = 3
}

public interface ISnmpData
{
    SnmpType TypeCode { get; }
}

/// <summary>
/// Holds text only, while the library's OctetString keeps raw bytes; nothing here gives bytes back.
/// </summary>
public sealed class OctetString : ISnmpData
{
    private readonly string _text;

    public OctetString(string text) => _text = text;

    public SnmpType TypeCode => SnmpType.OctetString;
    public override string ToString() => _text;
}

public sealed class Integer32 : ISnmpData
{
    private readonly int _value;

    public Integer32(int value) => _value = value;

    public SnmpType TypeCode => SnmpType.Integer32;
    public int ToInt32() => _value;
    public override string ToString() => _value.ToString();
}

public sealed class Counter32 : ISnmpData
{
    private readonly uint _value;

    public Counter32(uint value) => _value = value;

    public SnmpType TypeCode => SnmpType.Counter32;
    public uint ToUInt32() => _value;
    public override string ToString() => _value.ToString();
}

public sealed class Gauge32 : ISnmpData
{
    private readonly uint _value;

    public Gauge32(uint value) => _value = value;

    public SnmpType TypeCode => SnmpType.Gauge32;
    public uint ToUInt32() => _value;
    public override string ToString() => _value.ToString();
}

public sealed class Counter64 : ISnmpData
{
    private readonly ulong _value;

    public Counter64(ulong value) => _value = value;

    public SnmpType TypeCode => SnmpType.Counter64;
    public ulong ToUInt64() => _value;
    public override string ToString() => _value.ToString();
}

public sealed class TimeTicks : ISnmpData
{
    private readonly uint _value;

    public TimeTicks(uint value) => _value = value;

    public SnmpType TypeCode => SnmpType.TimeTicks;
    public override string ToString() => _value.ToString();
}

/// <summary>
/// Null, NoSuchObject, NoSuchInstance and EndOfMibView: a type with no value.
/// </summary>
public sealed class NoValue : ISnmpData
{
    public NoValue(SnmpType typeCode) => TypeCode = typeCode;

    public SnmpType TypeCode { get; }
}

/// <summary>
/// An OID; the text form has no leading dot, and two OIDs are equal when their numbers are.
/// </summary>
public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>
{
    private readonly uint[] _numbers;

    public ObjectIdentifier(string text)
    {
        _numbers = text.Trim().TrimStart('.').Split('.').Select(uint.Parse).ToArray();
    }

    public SnmpType TypeCode => SnmpType.ObjectIdentifier;

    public override string ToString() => string.Join('.', _numbers);

    public bool Equals(ObjectIdentifier? other) => other is not null && _numbers.AsSpan().SequenceEqual(other._numbers);
    public override bool Equals(object? obj) => Equals(obj as ObjectIdentifier);
    public override int GetHashCode() => ToString().GetHashCode();

    public static bool operator ==(ObjectIdentifier? left, ObjectIdentifier? right) => left is null ? right is null : left.Equals(right);
    public static bool operator !=(ObjectIdentifier? left, ObjectIdentifier? right) => !(left == right);
}

public sealed class Variable
{
    public Variable(ObjectIdentifier id) : this(id, new NoValue(SnmpType.Null))
    {
    }

    public Variable(ObjectIdentifier id, ISnmpData data)
    {
        Id = id;
        Data = data;
    }

    public ObjectIdentifier Id { get; }
    public ISnmpData Data { get; }
}
