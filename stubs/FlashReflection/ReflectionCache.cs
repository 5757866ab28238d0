// Stand-in for the FlashReflection package (not served here): the members the SNMP processor
// calls, over System.Reflection.
using System.Collections.Concurrent;
using System.Reflection;

namespace FlashReflection;

public sealed class ReflectionCache
{
    public static ReflectionCache Instance { get; } = new();

    private readonly ConcurrentDictionary<Type, ReflectionType> _types = new();

    public ReflectionType GetReflectionType<T>() => _types.GetOrAdd(typeof(T), t => new ReflectionType(t));
}

public sealed class ReflectionType
{
    public ReflectionType(Type type)
    {
        Properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => new ReflectionProperty(p))
            .ToList();
    }

    public IReadOnlyList<ReflectionProperty> Properties { get; }
}

public sealed class ReflectionProperty
{
    private readonly PropertyInfo _property;

    public ReflectionProperty(PropertyInfo property)
    {
        _property = property;
        Attributes = property.GetCustomAttributes(true).Cast<Attribute>().ToList();
    }

    public Type PropertyType => _property.PropertyType;
    public IReadOnlyList<Attribute> Attributes { get; }

    public void SetValue(object target, object? value) => _property.SetValue(target, value);
}
