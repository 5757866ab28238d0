/*
 * Picks the parser for a reflected property by looking only at the property's declared type. The
 * four parsers are created once as static instances and returned for every matching property, so
 * they must keep no state between calls.
 */
using System;

using FlashReflection;


namespace Lorlara.PowerAssist.SnmpProcessor.Parsers
{
    #nullable enable

    /// <summary>
    /// Returns an instance of the parser based on the property's type
    /// </summary>
    internal static class UpsSnmpParsingFactory
    {
        internal static IUpsSnmpValueParser GetParser(ReflectionProperty prop)
        {
            if (prop.PropertyType == typeof(string))
            {
                return StringValueParser;
            }
            if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
            {
                return IntValueParser;
            }
            if (prop.PropertyType == typeof(bool?) || prop.PropertyType == typeof(bool))
            {
                return BooleanValueParser;
            }
            // short, short? and any enum type reuse the integer parser, which converts the int
            // result to the property's own type or enum member.
            if(prop.PropertyType == typeof(short) || prop.PropertyType == typeof(short?) || prop.PropertyType.BaseType == typeof(Enum))
            {
                return IntValueParser;
            }
            if(prop.PropertyType == typeof(double) || prop.PropertyType == typeof(double?))
            {
                return DoubleValueParser;
            }
            // Any other type throws, including long and nullable enums, because a nullable enum's
            // BaseType is ValueType rather than Enum.
            throw new ArgumentException($"Property Type of { prop.PropertyType.FullName } is not supported. No parser has been defined.");
        }

#region "private properties"
        private static BooleanValueParser BooleanValueParser { get; } = new BooleanValueParser();
        private static DoubleValueParser DoubleValueParser { get; } = new DoubleValueParser();
        private static IntValueParser IntValueParser { get; } = new IntValueParser();
        private static StringValueParser StringValueParser { get; } = new StringValueParser();
#endregion
    }
}
