/*
 * Entity for one UPS reading of a given ReadingType. Value is stored as text whatever the data
 * type is, and there is an initial and a latest timestamp plus a foreign key to the owning Ups.
 */
using System;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class Reading
    {
        public long Id { get; set; }
        public long ReadingTypeId { get; set; }
        public string Value { get; set; } = null!;
        public DateTime InitialReadingTimestamp { get; set; }
        public DateTime LatestReadingTimestamp { get; set; }
        public long UpsId { get; set; }

        public virtual ReadingType ReadingType { get; set; } = null!;
        public virtual Ups Ups { get; set; } = null!;
    }
}
