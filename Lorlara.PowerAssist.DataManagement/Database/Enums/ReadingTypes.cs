/*
 * Smart enum of every reading kind a UPS reports. Each member is a private subclass that fixes its
 * name and value and supplies a localization key, an optional unit label key and a DataTypes kind.
 * ReadingTypeConfiguration seeds one ReadingType row per member: Value becomes Id, Name becomes
 * Name, and DataType becomes DataTypeId. Values must stay unique and stable, because they are the
 * seeded primary keys that readings refer to.
 */
using Ardalis.SmartEnum;

namespace Lorlara.PowerAssist.DataManagement.Database.Enums
{
    /// <summary>
    /// The class is abstract and its constructor is protected, so the only instances are the static
    /// members declared below.
    /// </summary>
    public abstract class ReadingTypes : SmartEnum<ReadingTypes>
    {
        /// <summary>
        /// Every member must supply this key; all of those shown begin with "Service.".
        /// </summary>
        public abstract string LocalizedKey { get; }

        protected ReadingTypes(string name, int value) : base(name, value)
        {
        }

        /// <summary>
        /// An empty key means the reading has no unit label. Only RuntimeToEmpty and the three
        /// voltages override it, so the Percent readings also return empty.
        /// </summary>
        public virtual string UnitOfMeasureLabelKey => string.Empty;
        /// <summary>
        /// Members that don't override this are String. That holds for OutputSource, AcPresent and
        /// the seven status readings from IsCharging through VoltageIsOutOfRange.
        /// </summary>
        public virtual DataTypes DataType => DataTypes.String;

        /// <summary>
        /// The stored name is the literal "RuntimeToEmpty", not the field name, so any lookup by
        /// name or by seeded Name must use that spelling.
        /// </summary>
        public static readonly ReadingTypes RunTimeToEmpty = new RuntimeToEmptyType();
        /// <summary>
        /// Each nested subclass holds one member's fixed name, value and overrides; being private,
        /// it is reached only through its static field.
        /// </summary>
        private class RuntimeToEmptyType : ReadingTypes
        {
            public RuntimeToEmptyType() : base("RuntimeToEmpty", 1)
            {
            }
            /// <summary>
            /// This is the only member whose unit key is minutes; its data type is Numeric.
            /// </summary>
            public override string UnitOfMeasureLabelKey => "Service.minutes";
            public override string LocalizedKey => "Service.Runtime to Empty";
            public override DataTypes DataType => DataTypes.Numeric;
        }
        
        /// <summary>
        /// Value 2 is seeded as the ReadingType Id; DataType Percent links it to DataType row 3.
        /// </summary>
        public static readonly ReadingTypes RemainingCapacity = new RemainingCapacityType();
        private class RemainingCapacityType : ReadingTypes
        {
            public RemainingCapacityType() : base(nameof(RemainingCapacity), 2)
            {
            }
            public override string LocalizedKey => "Service.Remaining Capacity";
            public override DataTypes DataType => DataTypes.Percent;
        }
        
        /// <summary>
        /// OutputSource overrides only its key, so it is String with no unit and is stored as
        /// DataTypeId 1.
        /// </summary>
        public static readonly ReadingTypes OutputSource = new OutputSourceType();
        private class OutputSourceType : ReadingTypes
        {
            public OutputSourceType() : base(nameof(OutputSource), 3)
            {
            }
            public override string LocalizedKey => "Service.Output Source";
        }
        
        /// <summary>
        /// The members with values 4 through 12 each override only LocalizedKey and keep the String
        /// default.
        /// </summary>
        public static readonly ReadingTypes AcPresent = new AcPresentType();
        private class AcPresentType : ReadingTypes
        {
            public AcPresentType() : base(nameof(AcPresent), 4)
            {
            }
            public override string LocalizedKey => "Service.AC Present";
        }
        
        public static readonly ReadingTypes IsCharging = new IsChargingType();
        private class IsChargingType : ReadingTypes
        {
            public IsChargingType() : base(nameof(IsCharging), 5)
            {
            }
            public override string LocalizedKey => "Service.Is Charging";
        }

        public static readonly ReadingTypes IsUpsOn = new IsUpsOnType();
        private class IsUpsOnType : ReadingTypes
        {
            public IsUpsOnType() : base(nameof(IsUpsOn), 6)
            {
            }
            public override string LocalizedKey => "Service.Is UPS On";
        }

        public static readonly ReadingTypes IsDischarging = new IsDischargingType();
        private class IsDischargingType : ReadingTypes
        {
            public IsDischargingType() : base(nameof(IsDischarging), 7)
            {
            }
            public override string LocalizedKey => "Service.Is Discharging";
        }

        public static readonly ReadingTypes FullyCharged = new FullyChargedType();
        private class FullyChargedType : ReadingTypes
        {
            public FullyChargedType() : base(nameof(FullyCharged), 8)
            {
            }
            public override string LocalizedKey => "Service.Fully Charged";
        }

        public static readonly ReadingTypes FullyDischarged = new FullyDischargedType();
        private class FullyDischargedType : ReadingTypes
        {
            public FullyDischargedType() : base(nameof(FullyDischarged), 9)
            {
            }
            public override string LocalizedKey => "Service.Fully Discharged";
        }

        public static readonly ReadingTypes InternalFailureDetected = new InternalFailureDetectedType();
        private class InternalFailureDetectedType : ReadingTypes
        {
            public InternalFailureDetectedType() : base(nameof(InternalFailureDetected), 10)
            {
            }
            public override string LocalizedKey => "Service.Internal Failure Detected";
        }

        public static readonly ReadingTypes NeedsReplacement = new NeedsReplacementType();
        private class NeedsReplacementType : ReadingTypes
        {
            public NeedsReplacementType() : base(nameof(NeedsReplacement), 11)
            {
            }
            public override string LocalizedKey => "Service.Needs Replacement";
        }

        public static readonly ReadingTypes VoltageIsOutOfRange = new VoltageIsOutOfRangeType();
        private class VoltageIsOutOfRangeType : ReadingTypes
        {
            public VoltageIsOutOfRangeType() : base(nameof(VoltageIsOutOfRange), 12)
            {
            }
            public override string LocalizedKey => "Service.Voltage Is Out Of Range";
        }

        /// <summary>
        /// Battery, output and input voltages are Numeric; the battery's is DC, output and input are AC.
        /// </summary>
        public static readonly ReadingTypes BatteryVoltage = new BatteryVoltageType();
        /// <summary>
        /// BatteryVoltage pairs value 13 with the "Service.V DC" unit key and Numeric, so it is
        /// seeded with DataTypeId 2.
        /// </summary>
        private class BatteryVoltageType : ReadingTypes
        {
            public BatteryVoltageType() : base(nameof(BatteryVoltage), 13)
            {
            }
            public override string LocalizedKey => "Service.Battery Voltage";
            public override string UnitOfMeasureLabelKey => "Service.V DC";
            public override DataTypes DataType => DataTypes.Numeric;
        }

        /// <summary>
        /// OutputVoltage and InputVoltage share the "Service.V AC" unit key, and both are Numeric.
        /// </summary>
        public static readonly ReadingTypes OutputVoltage = new OutputVoltageType();
        private class OutputVoltageType : ReadingTypes
        {
            public OutputVoltageType() : base(nameof(OutputVoltage), 14)
            {
            }
            public override string LocalizedKey => "Service.Output Voltage";
            public override string UnitOfMeasureLabelKey => "Service.V AC";
            public override DataTypes DataType => DataTypes.Numeric;
        }

        public static readonly ReadingTypes InputVoltage = new InputVoltageType();
        private class InputVoltageType : ReadingTypes
        {
            /// <summary>
            /// InputVoltage has value 16 although it is declared before PercentLoad; values, not
            /// declaration order, decide the seeded ids.
            /// </summary>
            public InputVoltageType() : base(nameof(InputVoltage), 16)
            {
            }
            public override string LocalizedKey => "Service.Input Voltage";
            public override string UnitOfMeasureLabelKey => "Service.V AC";
            public override DataTypes DataType => DataTypes.Numeric;
        }

        public static readonly ReadingTypes PercentLoad = new PercentLoadType();
        private class PercentLoadType : ReadingTypes
        {
            /// <summary>
            /// PercentLoad takes value 15, which fills the gap between OutputVoltage at 14 and
            /// InputVoltage at 16; it is Percent with no unit key.
            /// </summary>
            public PercentLoadType() : base(nameof(PercentLoad), 15)
            {
            }
            public override string LocalizedKey => "Service.Percent Load";
            public override DataTypes DataType => DataTypes.Percent;
        }
    }
}
