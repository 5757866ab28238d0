/*
 * Entity for one logged event of a UPS: a required note and timestamp, plus foreign keys to its
 * EventType and its Ups.
 */
using System;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class Event
    {
        public long Id { get; set; }
        public long EventTypeId { get; set; }
        public string Note { get; set; } = null!;
        public DateTime Timestamp { get; set; }
        public long UpsId { get; set; }

        public virtual EventType EventType { get; set; } = null!;
        public virtual Ups Ups { get; set; } = null!;
    }
}
