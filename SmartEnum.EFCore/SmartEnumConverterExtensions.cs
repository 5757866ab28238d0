/*
 * Attaches a SmartEnumConverter to each public property, on every entity's CLR type, whose type
 * derives from the two-parameter SmartEnum base. Entity types are read from modelBuilder.Model, so
 * only entities already registered when this runs are covered.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace SmartEnum.EFCore
{
    public static class SmartEnumConverterExtensions
    {
        public static void ConfigureSmartEnum(this ModelBuilder modelBuilder)
        {

            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                var properties = entityType.ClrType.GetProperties()
                    .Where(p => TypeUtil.IsDerived(p.PropertyType, typeof(Ardalis.SmartEnum.SmartEnum<,>)));

                foreach (var property in properties)
                {
                    // The base's second generic argument closes the converter type, e.g. int for a
                    // property typed as Color where Color derives from SmartEnum<Color, int>.
                    var valueType = TypeUtil.GetValueType(property.PropertyType, typeof(Ardalis.SmartEnum.SmartEnum<,>));

                    var converter = Activator.CreateInstance(typeof(Ardalis.SmartEnum.EFCore.SmartEnumConverter<,>).MakeGenericType(property.PropertyType, valueType));

                    modelBuilder
                        .Entity(entityType.Name)
                        .Property(property.Name)
                        .HasConversion((Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter)converter);
                }
            }
        }
    }
}
