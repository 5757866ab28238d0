/*
 * Walks a type's base-class chain to find a constructed form of a given generic type definition.
 * IsDerived reports whether one exists, and GetValueType returns that form's second type argument
 * or null.
 */
using System;

namespace SmartEnum.EFCore
{
    internal static class TypeUtil
    {
        public static bool IsDerived(Type objectType, Type mainType)
        {
            Type type = objectType.BaseType;
            // Only ancestors are examined, never objectType itself. The null check stops the walk
            // for types without a base class, such as interfaces, whose BaseType is null.
            while (type != typeof(object))
            {
                if (type == null) return false;

                if (type.IsGenericType && type.GetGenericTypeDefinition() == mainType)
                {
                    return true;
                }
                type = type.BaseType;
            }
            return false;
        }

        public static Type GetValueType(Type objectType, Type mainType)
        {
            Type type = objectType.BaseType;
            while (type != typeof(object))
            {
                if (type == null) return null;

                if (type.IsGenericType && type.GetGenericTypeDefinition() == mainType)
                {
                    return type.GenericTypeArguments[1];
                }

                type = type.BaseType;
            }
            return null;
        }

    }
}
