/*
 * Entity for one UPS device. Manufacturer and Model are set by configuration as required.
 * Identity, version, name, network address, both ports and the last connection time may be null.
 * The constructor starts its Event and Reading collections empty.
 */
using System;
using System.Collections.Generic;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class Ups
    {
        public Ups()
        {
            Event = new HashSet<Event>();
            Reading = new HashSet<Reading>();
        }

        public long Id { get; set; }
        public string Manufacturer { get; set; } = null!;
        public string Model { get; set; } = null!;
        public string? UniqueIdentifier { get; set; }
        public string? Version { get; set; }
        public string? Name { get; set; }
        public string? IpAddress { get; set; }
        public int? RestPort { get; set; }
        public int? EventPort { get; set; }
        public DateTime? LastConnectedTimestamp { get; set; }

        public virtual ICollection<Event> Event { get; set; }
        public virtual ICollection<Reading> Reading { get; set; }
    }
}
