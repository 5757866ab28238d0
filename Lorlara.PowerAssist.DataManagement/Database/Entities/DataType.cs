/*
 * Entity for a data type lookup row; the constructor starts ReadingType as an empty set so related
 * reading types can be added without a null check.
 */
using System.Collections.Generic;

namespace Lorlara.PowerAssist.DataManagement.Database.Entities
{
    public class DataType
    {
        public DataType()
        {
            ReadingType = new HashSet<ReadingType>();
        }

        public long Id { get; set; }
        public string Name { get; set; } = null!;

        public virtual ICollection<ReadingType> ReadingType { get; set; }
    }
}
