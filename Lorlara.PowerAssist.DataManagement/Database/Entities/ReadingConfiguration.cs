/*
 * Maps Reading with a unique Id index, two required timestamps, and foreign keys to ReadingType
 * and Ups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class ReadingConfiguration : IEntityTypeConfiguration<Reading>
    {
        public void Configure(EntityTypeBuilder<Reading> entity)
        {
            entity.HasIndex(e => e.Id, "IX_Reading_Id")
                .IsUnique();

            // Both composite indexes lead with ReadingTypeId. A query for one reading type that
            // filters or sorts by either timestamp can therefore use an index. Neither index is
            // unique, so rows may share a type and a time.
            entity.HasIndex(e => new { e.ReadingTypeId, e.InitialReadingTimestamp }, "InitialReadingTimestampIx");
            entity.HasIndex(e => new { e.ReadingTypeId, e.LatestReadingTimestamp }, "LatestReadingTimestampIx");

            entity.Property(e => e.InitialReadingTimestamp).IsRequired();

            entity.Property(e => e.LatestReadingTimestamp).IsRequired();

            // Under ClientSetNull, deleting a ReadingType does not cascade in the database; EF
            // Core clears the key only on tracked readings.
            entity.HasOne(d => d.ReadingType)
                .WithMany(p => p.Reading)
                .HasForeignKey(d => d.ReadingTypeId)
                .OnDelete(DeleteBehavior.ClientSetNull);

            // Under Cascade, removing a Ups removes all of its readings.
            entity.HasOne(d => d.Ups)
                .WithMany(p => p.Reading)
                .HasForeignKey(d => d.UpsId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }   
}
