/*
 * Entity for an event category; the constructor gives Event an empty set so linked events can be
 * added at once.
 */
using System.Collections.Generic;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class EventType
    {
        public EventType()
        {
            Event = new HashSet<Event>();
        }

        public long Id { get; set; }
        public string Name { get; set; } = null!;

        public virtual ICollection<Event> Event { get; set; }
    }
}
