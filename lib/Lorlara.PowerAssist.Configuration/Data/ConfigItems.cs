/*
 * The PowerAssist configuration tree that ConfigurationClient writes as JSON, with enums stored by
 * name. Every nested item and list is created by its initializer, so a new configuration has no
 * null sections, and a section absent from the file keeps its default object when read.
 * ServerConnectionConfigItem carries the settings of all four connection types at once, and
 * ConnectionType selects the one in use. The SNMP user names, community strings and secrets are
 * kept encrypted by UpsRsa, and they are decrypted only when a request is sent.
 */
namespace Lorlara.PowerAssist.Configuration.Data;

public class PowerAssistConfiguration
{
    public ShutdownConfigItem Shutdown { get; set; } = new();
    public ServerConnectionConfigItem ServerConnection { get; set; } = new();
}

public enum ShutdownType
{
    BatteryTimeRemaining,
    BatteryCapacity,
    AfterXMinutes,
    Immediately
}

public class ShutdownConfigItem
{
    public ShutdownType ShutdownType { get; set; } = ShutdownType.BatteryTimeRemaining;
    public int BatteryTimeRemainingMinutes { get; set; } = 5;
    public int BatteryCapacityPercent { get; set; } = 20;
    public int AfterXMinutes { get; set; } = 5;
    public bool ShutdownIfAllUpsLosesPower { get; set; }
    public bool MaintenanceModeActive { get; set; }
    public bool EnableScriptedShutdown { get; set; }
    public string? ScriptedShutdownFilePath { get; set; }
}

public enum ServerConnectionTypes
{
    UsbConnectedServer,
    RemotePowerAssist,
    WirelessDeviceConnection,
    SnmpConnection
}

public class ServerConnectionConfigItem
{
    /// <summary>
    /// Switching ConnectionType leaves the other connection sections and their values in place.
    /// </summary>
    public ServerConnectionTypes ConnectionType { get; set; } = ServerConnectionTypes.UsbConnectedServer;
    public ClientConnectionConfigItem ClientConnection { get; set; } = new();
    public SnmpConnectionConfigItem SnmpConnection { get; set; } = new();
    public WirelessConnectionConfigItem WirelessConnection { get; set; } = new();
}

public class ClientConnectionConfigItem
{
    public string? RemoteServerHostName { get; set; }
    public bool ShutdownIfRemotePowerAssistIsOffline { get; set; }
    public int RemotePowerAssistOfflineMaxTimeInSeconds { get; set; } = 60;
}

public class WirelessConnectionConfigItem
{
    public List<string> HostNames { get; set; } = new();
}

public class SnmpConnectionConfigItem
{
    /// <summary>
    /// Each entry is one SNMP agent. In the example, poll puts a single item here under
    /// SnmpConnection.
    /// </summary>
    public List<SnmpUpsConfigItem> SnmpUpses { get; set; } = new();
    public int SnmpTimeoutMilliseconds { get; set; } = 2000;
    /// <summary>
    /// Semicolon-separated manufacturer names that are monitored.
    /// </summary>
    public string SupportedUpsManufacturerString { get; set; } = "Altaria";
}

public class SnmpUpsConfigItem
{
    public enum SnmpVersionTypes
    {
        V1,
        V3
    }

    public string HostName { get; set; } = string.Empty;
    /// <summary>
    /// 161 is the standard SNMP agent port.
    /// </summary>
    public int Port { get; set; } = 161;
    /// <summary>
    /// With no initializer and V1 as the first member, an item that does not set a version is
    /// treated as V1, which also uses the V1V2Connection community string.
    /// </summary>
    public SnmpVersionTypes SnmpVersion { get; set; }
    public SnmpV1V2ConnectionConfigItem V1V2Connection { get; set; } = new();
    public SnmpV3ConnectionConfigItem V3Connection { get; set; } = new();
}

/// <summary>
/// The community string is stored encrypted.
/// </summary>
public class SnmpV1V2ConnectionConfigItem
{
    public string? PublicCommunityString { get; set; }
}

/// <summary>
/// User name and secrets are stored encrypted.
/// </summary>
public class SnmpV3ConnectionConfigItem
{
    /// <summary>
    /// Both enums start at 1, so default(...), which is 0, is not a member. The initializers below
    /// set None explicitly for that reason.
    /// </summary>
    public enum Snmpv3AuthenticationTypes
    {
        None = 1,
        Md5,
        Sha1,
        Sha256,
        Sha384,
        Sha512
    }

    public enum Snmpv3PrivacyTypes
    {
        None = 1,
        Des,
        TripleDes,
        Aes,
        Aes192,
        Aes256
    }

    public string? UserName { get; set; }
    public string? AuthenticationSecret { get; set; }
    public string? PrivacySecret { get; set; }
    /// <summary>
    /// The example parses these from text ignoring case. The JSON file stores them by name, so
    /// renaming a member breaks existing configuration files.
    /// </summary>
    public Snmpv3AuthenticationTypes AuthenticationType { get; set; } = Snmpv3AuthenticationTypes.None;
    public Snmpv3PrivacyTypes PrivacyType { get; set; } = Snmpv3PrivacyTypes.None;
}
