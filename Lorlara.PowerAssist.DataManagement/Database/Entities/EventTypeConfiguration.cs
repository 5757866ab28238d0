/*
 * Maps EventType with a unique Id index and seeds one row per EventTypes member. Id comes from the
 * member's Value and Name from its Name, so Warning is seeded as row 2 named "Warning".
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Lorlara.PowerAssist.DataManagement.Database.Enums;
using SmartEnum.EFCore;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    class EventTypeConfiguration : IEntityTypeConfiguration<EventType>
    {
        public void Configure(EntityTypeBuilder<EventType> entity)
        {
            entity.HasIndex(e => e.Id, "IX_EventType_Id")
                .IsUnique();

            entity.HasData(EventTypes.List.Select(rt => new EventType { Name = rt.Name, Id = rt.Value }));
        }
    }   
}
