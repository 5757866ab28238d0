/*
 * Maps ReadingType with unique indexes on Id and Name, a required Name, and seed rows built from
 * ReadingTypes.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Lorlara.PowerAssist.DataManagement.Database.Enums;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class ReadingTypeConfiguration : IEntityTypeConfiguration<ReadingType>
    {
        public void Configure(EntityTypeBuilder<ReadingType> entity)
        {
            entity.HasIndex(e => e.Id, "IX_ReadingType_Id")
                .IsUnique();

            // Because Name must be unique, no two ReadingTypes members may share a name or seeding
            // will break.
            entity.HasIndex(e => e.Name, "IX_ReadingType_Name")
                .IsUnique();

            entity.Property(e => e.Name).IsRequired();

            // DataTypeId is taken from the member's DataType through SmartEnum's implicit
            // conversion to its int Value. For example, BatteryVoltage seeds Id 13 with DataTypeId
            // 2, which is Numeric.
            entity.HasData(ReadingTypes.List.Select(rt => new ReadingType { Name = rt.Name, Id = rt.Value, DataTypeId = rt.DataType }));
        }
    }   
}
