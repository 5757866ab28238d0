/*
 * The root of the YAML configuration, with a connection section and a shutdown-conditions section.
 * The connection section names a connection type and keeps per-device details for SNMP or wireless
 * in dictionaries keyed by string. Each SNMP entry always carries both a V1V2 and a V3 sub-object,
 * and its Version value chooses which one applies. The constructor fills both top-level sections,
 * so a freshly built item serializes the full tree.
 */
using PowerAssistUtility.Data.Configuration;
using YamlDotNet.Serialization;

namespace PowerAssistUtility.Data
{
    internal sealed class PowerAssistConfigurationItem
    {
        /// <summary>
        /// Both sections are created here, so a new item never has a null section and can be
        /// exported at once.
        /// </summary>
        public PowerAssistConfigurationItem()
        {
            PowerAssistConnectionSection = new PowerAssistConnectionSection();
            PowerAssistShutdownConditionsSection = new();
        }

        [YamlMember(Description = "UPS Connection Configuration Section specifying how Power Assist should connect to the UPS")]
        public PowerAssistConnectionSection PowerAssistConnectionSection { get; set; }

        [YamlMember(Description = "Shutdown Conditions Section specifying the settings that Power Assist will use to trigger a shutdown")]
        public PowerAssistShutdownConditionsSection PowerAssistShutdownConditionsSection { get; set; }
    }

    internal class PowerAssistConnectionSection
    {
        /// <summary>
        /// The enum member names are the values written in YAML. For example, "ConnectionType:
        /// FromSnmpServer" selects the SnmpUpses dictionary.
        /// </summary>
        public enum ConnectionTypes
        {
            FromUsb,
            FromRemoteServer,
            FromWireless,
            FromSnmpServer
        }

        [YamlMember(Description = "The type of connection that Power Assist will use to communicate with the UPS. Options: FromUsb, FromRemoteServer, FromWireless, FromSnmpServer, FromWireless")]
        public ConnectionTypes ConnectionType { get; set; }

        [YamlMember(Description = "The IP address of the Remote Server if ConnectionType = FromRemoteServer")]
        public string? RemoteServerHostName { get; set; }

        /// <summary>
        /// A string key names each device entry, and the description allows at most two. The
        /// dictionary stays null when the key is absent.
        /// </summary>
        [YamlMember(Description = "SNMP server connection information if ConnectionType = FromSnmpServer. Up to 2 UPS devices may be connected using SNMP")]
        public Dictionary<string, SnmpConnectionConfigurationItem>? SnmpUpses { get; set; }

        [YamlMember(Description = "Wireless connection information if ConnectionType = FromWireless. Up to 2 UPS devices may be connected using Wireless")]
        public Dictionary<string, WirelessConnectionConfigurationItem>? WirelessUpses { get; set; }
    }

    internal class SnmpConnectionConfigurationItem
    {
        public enum SnmpVersionTypes
        {
            V1V2,
            V3
        }

        [YamlMember(Description = "Port of SNMP Server")]
        public Int32 Port { get; set; }

        [YamlMember(Description = "Which SNMP version to use. Options: V1V2, V3")]
        public SnmpVersionTypes Version { get; set; }

        [YamlMember(Description = "Host Name for SNMP Server")]
        public string HostName { get; set; }

        /// <summary>
        /// Both sub-objects are created whatever the Version, so neither is null; Version decides
        /// which one is used.
        /// </summary>
        public SnmpV1V2ConnectionConfigurationItem V1V2Connection { get; set; } = new ();
        public SnmpV3ConnectionConfigurationItem V3Connection { get; set; } = new();
    }

    internal class SnmpV1V2ConnectionConfigurationItem
    {
    }

    internal class SnmpV3ConnectionConfigurationItem
    {
        /// <summary>
        /// Numbering starts at None = 1, so Md5 is 2 and Sha512 is 6. The enum's default value 0
        /// has no name, which is why the properties below set None explicitly.
        /// </summary>
        public enum AuthenticationTypes
        {
            None = 1,
            Md5,
            Sha1,
            Sha256,
            Sha384,
            Sha512
        }

        public enum PrivacyTypes
        {
            None = 1,
            Des,
            Tripledes,
            Aes,
            Aes192,
            Aes256
        }

        [YamlMember(Description = "The authentication type to use for the SNMP V3 connection. Options: None, Md5, Sha1, Sha256, Sha384, Sha512")]
        public AuthenticationTypes AuthenticationType { get; set; } = AuthenticationTypes.None;

        [YamlMember(Description = "The privacy type to use for the SNMP V3 connection. Options: None, Des, Tripledes, Aes, Aes192, Aes256")]
        public PrivacyTypes PrivacyType { get; set; } = PrivacyTypes.None;
    }

    /// <summary>
    /// The description calls HostName an IP address, but any string is accepted.
    /// </summary>
    internal class WirelessConnectionConfigurationItem
    {
        [YamlMember(Description = "IP Address of Altaria Dongle")]
        public string HostName { get; set; }
    }
}
