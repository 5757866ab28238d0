/*
 * Smart enum of event severities: Informational is 1, Warning 2 and Critical 3. Each value becomes
 * a seeded EventType row id, and each name becomes its Name.
 */
using Ardalis.SmartEnum;

namespace Lorlara.PowerAssist.DataManagement.Database.Enums
{
    public class EventTypes : SmartEnum<EventTypes>
    {
        protected EventTypes(string name, int value) : base(name, value)
        {
        }
        
        public static readonly EventTypes Informational = new(nameof(Informational), 1);
        public static readonly EventTypes Warning = new(nameof(Warning), 2);
        public static readonly EventTypes Critical = new(nameof(Critical), 3);
    }
}
