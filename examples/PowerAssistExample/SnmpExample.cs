/*
 * Turns command-line arguments into an SnmpUpsConfigItem and runs one UpsSnmpProcessor operation.
 * "poll" wraps the item in an SNMP server connection and reads the UPS information. "discover"
 * probes an address range, and "test" checks one connection, both with a 1000 ms timeout. Poll and
 * test encrypt the secrets with UpsRsa as the stored configuration does, whereas discovery passes
 * them plain, which matches the decrypt flag of the processor's V3 GET.
 */
using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration.Data;
using Lorlara.PowerAssist.Contracts.Data.Requests;
using Lorlara.PowerAssist.SnmpProcessor;

namespace PowerAssistExample;

/// <summary>
/// The service's SNMP part: poll a configured UPS, discover an address range, test a connection.
/// </summary>
internal static class SnmpExample
{
    private const string Manufacturers = "Altaria";

    /// <summary>
    /// v1: host port v1 community; v3: host port v3 user authType authSecret privType privSecret.
    /// The secrets are encrypted as the configuration stores them.
    /// </summary>
    private static SnmpUpsConfigItem ConfigItem(string[] args, bool encrypt)
    {
        // ElementAtOrDefault gives null for a missing argument, and Encrypt passes null through,
        // so an absent secret stays null either way.
        string? Secret(int index) => encrypt ? UpsRsa.Encrypt(args.ElementAtOrDefault(index)) : args.ElementAtOrDefault(index);
        var item = new SnmpUpsConfigItem { HostName = args[0], Port = int.Parse(args[1]) };
        // Any word other than "v3", such as "v1", "v2" or a typo, takes this v1 branch, and
        // SnmpVersion keeps its default of V1.
        if (args[2] == "v3")
        {
            item.SnmpVersion = SnmpUpsConfigItem.SnmpVersionTypes.V3;
            item.V3Connection.UserName = Secret(3);
            // Parsing ignores case, so "sha256" works. A missing type gives None, and an unknown
            // name throws ArgumentException.
            item.V3Connection.AuthenticationType = Enum.Parse<SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes>(args.ElementAtOrDefault(4) ?? "None", true);
            item.V3Connection.AuthenticationSecret = Secret(5);
            item.V3Connection.PrivacyType = Enum.Parse<SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes>(args.ElementAtOrDefault(6) ?? "None", true);
            item.V3Connection.PrivacySecret = Secret(7);
        }
        else
        {
            item.V1V2Connection.PublicCommunityString = Secret(3);
        }
        return item;
    }

    public static void Run(string[] args, Action<string, object?> print)
    {
        var processor = new UpsSnmpProcessor();
        switch (args.ElementAtOrDefault(0))
        {
            case "poll":
                var connection = new ServerConnectionConfigItem { ConnectionType = ServerConnectionTypes.SnmpConnection };
                connection.SnmpConnection.SupportedUpsManufacturerString = Manufacturers;
                // args[1..] drops the verb, so ConfigItem sees the host first.
                connection.SnmpConnection.SnmpUpses.Add(ConfigItem(args[1..], true));
                print("GetUpsInformation", processor.GetUpsInformation(connection));
                break;
            case "discover":
                var request = new SnmpDiscoveryRequest { BeginIpAddress = args[1], EndIpAddress = args[2], SnmpConfiguration = ConfigItem(new[] { args[1] }.Concat(args[3..]).ToArray(), false) };
                print("DiscoverSnmpUpsDevices", processor.DiscoverSnmpUpsDevices(request, 1000, Manufacturers));
                break;
            case "test":
                print("TestSnmpConnection", processor.TestSnmpConnection(ConfigItem(args[1..], true), 1000));
                break;
            default:
                throw new ArgumentException("snmp poll|test <host> <port> v1 <community> | v3 <user> <authType> <authSecret> <privType> <privSecret>; snmp discover <first> <last> <port> v1 <community>");
        }
    }
}
