/*
 * Maps Event with a unique Id index, a required Note and Timestamp, and foreign keys to EventType
 * and Ups.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class EventConfiguration : IEntityTypeConfiguration<Event>
    {
        public void Configure(EntityTypeBuilder<Event> entity)
        {
            entity.HasIndex(e => e.Id, "IX_Event_Id")
                .IsUnique();

            entity.Property(e => e.Note).IsRequired();

            entity.Property(e => e.Timestamp).IsRequired();

            // Under ClientSetNull, the database does not cascade when an EventType is deleted; EF
            // Core clears the key only on events it is tracking.
            entity.HasOne(d => d.EventType)
                .WithMany(p => p.Event)
                .HasForeignKey(d => d.EventTypeId)
                .OnDelete(DeleteBehavior.ClientSetNull);

            // Under Cascade, deleting a Ups also deletes every one of its events.
            entity.HasOne(d => d.Ups)
                .WithMany(p => p.Event)
                .HasForeignKey(d => d.UpsId)
                .OnDelete(DeleteBehavior.Cascade);

        }
    }   
}
