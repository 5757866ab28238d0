/*
 * Entity for a kind of reading; it points to its DataType through DataTypeId and starts with an
 * empty Reading set.
 */
using System.Collections.Generic;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class ReadingType
    {
        public ReadingType()
        {
            Reading = new HashSet<Reading>();
        }

        public long Id { get; set; }
        public string Name { get; set; } = null!;
        public long DataTypeId { get; set; }

        public virtual ICollection<Reading> Reading { get; set; }
        public virtual DataType DataType { get; set; } = null!;
    }
}
