/*
 * The shutdown-conditions part of the YAML configuration. Every property is nullable, so a key
 * that is absent stays null rather than taking a default. Each YamlMember description tells the
 * reader which other key a value depends on and what range it should take. Nothing in this class
 * checks those ranges or dependencies.
 */
using Lorlara.PowerAssist.Configuration.Data;
using YamlDotNet.Serialization;

namespace PowerAssistUtility.Data.Configuration
{
    public class PowerAssistShutdownConditionsSection
    {
        /// <summary>
        /// The chosen type decides which numeric key applies: BatteryTimeRemaining uses
        /// BatteryTimeRemainingMinutes, BatteryCapacity uses BatteryCapacityPercent and
        /// AfterXMinutes uses AfterXMinutes. The other two numeric keys are then irrelevant.
        /// </summary>
        [YamlMember(Description = "Shutdown trigger to use when UPS goes on battery. Options: BatteryTimeRemaining, BatteryCapacity, AfterXMinutes, Immediately")]
        public ShutdownType? ShutdownType { get; set; }

        [YamlMember(Description = "If ShutdownType = BatteryTimeRemaining, the number of minutes of time remaining on battery to trigger shutdown. Valid range: 2-120")]
        public Int32? BatteryTimeRemainingMinutes { get; set; }

        [YamlMember(Description = "If ShutdownType = BatteryCapacity, the percent of battery capacity to trigger shutdown. Valid range: 2-99")]
        public Int32? BatteryCapacityPercent { get; set; }

        [YamlMember(Description = "If ShutdownType = AfterXMinutes, the number of minutes to wait when UPS goes on battery before triggering shutdown. Valid range 1-120")]
        public Int32? AfterXMinutes { get; set; }

        /// <summary>
        /// This only matters with more than one monitored UPS, which the connection section allows
        /// up to two of.
        /// </summary>
        [YamlMember(Description = "If monitoring more than 1 UPS, don't trigger shutdown until ALL UPS devices lose power. Valid options: True or False")]
        public bool? ShutdownIfAllUpsLosesPower { get; set; }

        [YamlMember(Description = "Trigger shutdown if the Remote Server is offline and ConnectionType = FromRemoteServer. Options: True or False")]
        public bool? ShutdownIfRemotePowerAssistIsOffline { get; set; }

        /// <summary>
        /// This delay goes with the boolean above, and both apply only to the FromRemoteServer
        /// connection type.
        /// </summary>
        [YamlMember(Description = "Number of seconds to delay shutdown if Remote Power Assist becomes offline. Requires that ShutdownIfRemotePowerAssistIsOffine = True and ConnectionType = FromRemoteServer. Valid Range: 10-300 ")]
        public int? ShutdownDelayInSecondsIfRemotePowerAssistIsOffline { get; set; }

        [YamlMember(Description = "Set Maintenance Mode, if no shutdown will be triggered when UPS goes on battery. Valid options: True or False")]
        public bool? MaintenanceModeActive { get; set; }

        [YamlMember(Description = "If specified, then the shutdown will be handled by a script. Valid  options: True or False")]
        public bool? EnableScriptedShutdown { get; set; }

        /// <summary>
        /// The path only applies when EnableScriptedShutdown is true.
        /// </summary>
        [YamlMember(Description = "The BASH script that will be executed when shutdown conditions are triggered and EnableScriptedShutdown is set")]
        public string? ScriptedShutdownFilePath { get; set; }
    }
}
