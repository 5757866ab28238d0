/*
 * Maps Ups with a unique index on Id and makes Manufacturer and Model required columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class UpsConfiguration : IEntityTypeConfiguration<Ups>
    {
        public void Configure(EntityTypeBuilder<Ups> entity)
        {
            entity.HasIndex(e => e.Id, "IX_Ups_Id")
                .IsUnique();

            entity.Property(e => e.Manufacturer).IsRequired();

            entity.Property(e => e.Model).IsRequired();
        }
    }   
}
