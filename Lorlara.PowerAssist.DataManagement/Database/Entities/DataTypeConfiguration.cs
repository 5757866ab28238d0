/*
 * Maps DataType to its table with a unique index on Id and a required Name, and seeds one row per
 * DataTypes member. Each seeded row takes its Id from the member's Value and its Name from the
 * member's Name, so String becomes row 1.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Lorlara.PowerAssist.DataManagement.Database.Enums;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class DataTypeConfiguration : IEntityTypeConfiguration<DataType>
    {
        public void Configure(EntityTypeBuilder<DataType> entity)
        {
            entity.HasIndex(e => e.Id, "IX_DataType_Id")
                .IsUnique();

            entity.Property(e => e.Name).IsRequired();

            entity.HasData(DataTypes.List.Select(rt => new DataType { Name = rt.Name, Id = rt.Value }));
        }
    }   
}
