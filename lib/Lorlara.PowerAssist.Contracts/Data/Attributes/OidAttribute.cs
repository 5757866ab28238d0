namespace Lorlara.PowerAssist.Contracts.Data.Attributes;

/// <summary>
/// Turns a raw SNMP value into the property's value.
/// </summary>
public interface IOidConverter<out T>
{
    T Convert(object value);
}

/// <summary>
/// Marks a property with the SNMP object identifier its value is read from, and optionally a
/// converter type implementing <see cref="IOidConverter{T}"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class OidAttribute : Attribute
{
    public OidAttribute(string oid, Type? converterType = null)
    {
        Oid = oid;
        OidList = new List<string> { oid };
        ConverterType = converterType;
    }

    public string Oid { get; }
    public List<string> OidList { get; }
    public Type? ConverterType { get; }

    /// <summary>
    /// Null when no converter was given for this type of value.
    /// </summary>
    public IOidConverter<T>? GetConverter<T>()
        => ConverterType == null ? null : Activator.CreateInstance(ConverterType) as IOidConverter<T>;
}
