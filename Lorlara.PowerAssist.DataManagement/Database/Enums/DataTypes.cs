/*
 * Smart enum of value kinds: String is 1, Numeric 2 and Percent 3. These values are seeded as
 * DataType row ids, so changing one changes those keys.
 */
using Ardalis.SmartEnum;

namespace Lorlara.PowerAssist.DataManagement.Database.Enums
{
    public class DataTypes : SmartEnum<DataTypes>
    {
        protected DataTypes(string name, int value) : base(name, value)
        {
        }
        
        public static readonly DataTypes String = new(nameof(String), 1);
        public static readonly DataTypes Numeric = new(nameof(Numeric), 2);
        public static readonly DataTypes Percent = new(nameof(Percent), 3);
    }
}
