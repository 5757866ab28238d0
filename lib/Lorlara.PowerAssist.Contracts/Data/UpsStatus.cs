/*
 * Holds one UPS's readings and flags. Properties marked [Oid] are read from UPS-MIB or vendor
 * object identifiers, some through a nested converter that maps the raw SNMP value. Nullable
 * readings stay null when they are not read. OutputSource is not nullable, so an unread value is
 * 0, which is no member. OidAttribute.GetConverter creates the converters with
 * Activator.CreateInstance, so each needs a public parameterless constructor.
 */
using Lorlara.PowerAssist.Contracts.Data.Attributes;

namespace Lorlara.PowerAssist.Contracts.Data;

/// <summary>
/// The readings and flags of one UPS. Null means the value was not read.
/// </summary>
public class UpsStatus
{
    /// <summary>
    /// The numbers differ from upsOutputSource, so raw values cannot be cast directly. Members
    /// after Eco continue from 5: Off is 6, OnBattery is 7 and Smart_Boost is 8.
    /// </summary>
    public enum OutputSourceTypes
    {
        Normal = 1,
        Battery = 2,
        Bypass = 3,
        Eco = 5,
        Off,
        OnBattery,
        Smart_Boost
    }

    /// <summary>
    /// upsOutputSource: other(1), none(2), normal(3), bypass(4), battery(5), booster(6), reducer(7).
    /// </summary>
    [Oid("1.3.6.1.2.1.33.1.4.1.0", typeof(UpsMibOutputSourceConverter))]
    public OutputSourceTypes OutputSource { get; set; }

    [Oid("1.3.6.1.2.1.33.1.2.4.0")]
    public int? RemainingCapacityInPercent { get; set; }

    /// <summary>
    /// upsEstimatedMinutesRemaining, turned into seconds.
    /// </summary>
    [Oid("1.3.6.1.2.1.33.1.2.3.0", typeof(MinutesToSecondsConverter))]
    public int? RunTimeToEmptyInSeconds { get; set; }

    /// <summary>
    /// upsBatteryVoltage arrives in 0.1 V DC.
    /// </summary>
    [Oid("1.3.6.1.2.1.33.1.2.5.0", typeof(TenthsConverter))]
    public double? BatteryVoltage { get; set; }

    /// <summary>
    /// upsOutputPercentLoad of the first output line.
    /// </summary>
    [Oid("1.3.6.1.2.1.33.1.4.4.1.5.1")]
    public int? PercentLoad { get; set; }

    /// <summary>
    /// The lists start empty, and each entry is nullable, so one line's voltage can be missing
    /// while the others are present.
    /// </summary>
    public VoltageReadings InputVoltages { get; set; } = new();
    public VoltageReadings OutputVoltages { get; set; } = new();

    public bool? IsUpsOn { get; set; }
    public bool? IsAcPresent { get; set; }
    public bool? IsCharging { get; set; }
    public bool? IsDischarging { get; set; }
    public bool? FullyCharged { get; set; }
    public bool? FullyDischarged { get; set; }
    public bool? NeedsReplacement { get; set; }
    public bool? BelowRemainingCapacityLimit { get; set; }
    public bool? IsOverload { get; set; }
    public bool? VoltageIsOutOfRange { get; set; }
    public bool? IsInternalFailure { get; set; }
    public bool? IsShutDownImminent { get; set; }

    public class VoltageReadings
    {
        public List<double?> Voltages { get; set; } = new();
    }

    public class UpsMibOutputSourceConverter : IOidConverter<int>
    {
        /// <summary>
        /// For example, raw 5 (battery) gives OnBattery, which is 7. Raw 3 (normal) and raw 7
        /// (reducer) both give Normal, which is 1. Raw 1 (other) or any unlisted value gives 0.
        /// </summary>
        public int Convert(object value) => System.Convert.ToInt32(value) switch
        {
            2 => (int)OutputSourceTypes.Off,
            3 or 7 => (int)OutputSourceTypes.Normal,
            4 => (int)OutputSourceTypes.Bypass,
            5 => (int)OutputSourceTypes.OnBattery,
            6 => (int)OutputSourceTypes.Smart_Boost,
            _ => 0
        };
    }

    public class MinutesToSecondsConverter : IOidConverter<int>
    {
        /// <summary>
        /// For example, 12 minutes gives 720 seconds. A raw value above 35,791,394 overflows int
        /// and wraps in the default unchecked context.
        /// </summary>
        public int Convert(object value) => System.Convert.ToInt32(value) * 60;
    }

    public class TenthsConverter : IOidConverter<double>
    {
        /// <summary>
        /// For example, a raw 543 gives 54.3 V. The division is done in double, so no tenths are
        /// lost.
        /// </summary>
        public double Convert(object value) => System.Convert.ToDouble(value) / 10;
    }
}
