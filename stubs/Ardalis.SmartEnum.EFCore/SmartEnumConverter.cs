// Stand-in for the Ardalis.SmartEnum.EFCore package (not served here): the value converter that
// stores a SmartEnum as its value and reads it back with FromValue.
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Ardalis.SmartEnum.EFCore;

public class SmartEnumConverter<TEnum, TValue> : ValueConverter<TEnum, TValue>
    where TEnum : SmartEnum<TEnum, TValue>
    where TValue : IEquatable<TValue>, IComparable<TValue>
{
    public SmartEnumConverter()
        : base(item => item.Value, value => SmartEnum<TEnum, TValue>.FromValue(value))
    {
    }
}
