/*
 * Round-trips the config command. YAML is written to a temporary file and imported together with
 * secrets given as options. The stored result is then read back through ConfigurationClient and
 * exported again. The tests check five things: imported values land under their stored names;
 * secrets are kept only in encrypted form and never exported; out-of-range values are refused
 * without touching the stored file; a partial import keeps earlier values; and unparsable YAML
 * fails with exit code 1.
 */
using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration;
using Lorlara.PowerAssist.Configuration.Data;

namespace PowerAssist.Tests;

/// <summary>
/// config --import / --export against the configuration stored beside the tests (the program's
/// base directory). The tests of this class run one after another, as they share that file.
/// </summary>
public class ConfigCommandTests
{
    /// <summary>
    /// The YAML names differ from the stored ones. FromSnmpServer becomes
    /// ServerConnectionTypes.SnmpConnection, and Version V1V2 becomes SnmpVersionTypes.V1. The
    /// shutdown section's remote-offline flag and delay land in ServerConnection.ClientConnection.
    /// The two UPS entries keep their order, so Ups 1 is index 0.
    /// </summary>
    private const string TwoSnmpUpses = """
        PowerAssistConnectionSection:
          ConnectionType: FromSnmpServer
          RemoteServerHostName: remote.example
          SnmpUpses:
            Ups 1:
              Port: 1161
              Version: V1V2
              HostName: 127.0.0.1
              V3Connection:
                AuthenticationType: None
                PrivacyType: None
            Ups 2:
              Port: 1162
              Version: V3
              HostName: 127.0.0.2
              V3Connection:
                AuthenticationType: Sha256
                PrivacyType: Aes192
        PowerAssistShutdownConditionsSection:
          ShutdownType: AfterXMinutes
          BatteryTimeRemainingMinutes: 7
          BatteryCapacityPercent: 33
          AfterXMinutes: 11
          ShutdownIfAllUpsLosesPower: true
          ShutdownIfRemotePowerAssistIsOffline: true
          ShutdownDelayInSecondsIfRemotePowerAssistIsOffline: 45
          MaintenanceModeActive: true
          EnableScriptedShutdown: true
          ScriptedShutdownFilePath: /opt/shutdown.sh
        """;

    /// <summary>
    /// Option and value pairs; the digit in each option picks the UPS by position, so the value
    /// with suffix n belongs to upses[n - 1] in the checks below.
    /// </summary>
    private static readonly string[] Secrets =
    {
        "--publiccommunitystring1", "public1", "--publiccommunitystring2", "public2",
        "--authenticationsecret1", "auth1", "--authenticationsecret2", "auth2",
        "--privacysecret1", "priv1", "--privacysecret2", "priv2",
        "--username1", "user1", "--username2", "user2"
    };

    /// <summary>
    /// The key pair is made here first, so the utility and these tests share it.
    /// </summary>
    public ConfigCommandTests() => UpsRsa.Encrypt("key pair");

    /// <summary>
    /// Only the output is returned; callers judge success from its text, and the exit code is not
    /// looked at.
    /// </summary>
    private static string Import(string yaml, params string[] secrets)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, yaml);
        return Utility.Run(new[] { "config", file, "--import" }.Concat(secrets).ToArray()).output;
    }

    [Fact]
    public void ImportStoresEveryValueAndEncryptedSecretsThenExportWritesThemWithoutSecrets()
    {
        var output = Import(TwoSnmpUpses, Secrets);
        Assert.Contains("successfully imported", output);

        // A new ConfigurationClient reads what the import stored, so these checks see the saved
        // configuration rather than anything held by the test.
        var stored = new ConfigurationClient(false).Configuration;
        Assert.Equal(ShutdownType.AfterXMinutes, stored.Shutdown.ShutdownType);
        Assert.Equal((7, 33, 11), (stored.Shutdown.BatteryTimeRemainingMinutes, stored.Shutdown.BatteryCapacityPercent, stored.Shutdown.AfterXMinutes));
        Assert.True(stored.Shutdown.ShutdownIfAllUpsLosesPower && stored.Shutdown.MaintenanceModeActive && stored.Shutdown.EnableScriptedShutdown);
        Assert.Equal("/opt/shutdown.sh", stored.Shutdown.ScriptedShutdownFilePath);
        Assert.Equal(ServerConnectionTypes.SnmpConnection, stored.ServerConnection.ConnectionType);
        Assert.Equal("remote.example", stored.ServerConnection.ClientConnection.RemoteServerHostName);
        Assert.True(stored.ServerConnection.ClientConnection.ShutdownIfRemotePowerAssistIsOffline);
        Assert.Equal(45, stored.ServerConnection.ClientConnection.RemotePowerAssistOfflineMaxTimeInSeconds);

        var upses = stored.ServerConnection.SnmpConnection.SnmpUpses;
        Assert.Equal(2, upses.Count);
        Assert.Equal(("127.0.0.1", 1161, SnmpUpsConfigItem.SnmpVersionTypes.V1), (upses[0].HostName, upses[0].Port, upses[0].SnmpVersion));
        Assert.Equal(("127.0.0.2", 1162, SnmpUpsConfigItem.SnmpVersionTypes.V3), (upses[1].HostName, upses[1].Port, upses[1].SnmpVersion));
        Assert.Equal(SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha256, upses[1].V3Connection.AuthenticationType);
        Assert.Equal(SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Aes192, upses[1].V3Connection.PrivacyType);
        for (var i = 0; i < 2; i++)
        {
            var n = i + 1;
            // Each stored secret must differ from its plain text yet decrypt back to it with the
            // shared key pair.
            Assert.NotEqual($"public{n}", upses[i].V1V2Connection.PublicCommunityString);
            Assert.Equal($"public{n}", UpsRsa.Decrypt(upses[i].V1V2Connection.PublicCommunityString));
            Assert.Equal($"auth{n}", UpsRsa.Decrypt(upses[i].V3Connection.AuthenticationSecret));
            Assert.Equal($"priv{n}", UpsRsa.Decrypt(upses[i].V3Connection.PrivacySecret));
            Assert.Equal($"user{n}", UpsRsa.Decrypt(upses[i].V3Connection.UserName));
        }

        var exportFile = Path.GetTempFileName();
        var (exitCode, exported) = Utility.Run("config", exportFile, "--export");
        Assert.Contains("successfully exported", exported);
        Assert.Equal(0, exitCode);
        var yaml = File.ReadAllText(exportFile);
        // The export writes the YAML names back, keeps explanatory comment lines, and leaves out
        // every secret, whether in plain text or in its stored encrypted form.
        Assert.Contains("# Shutdown trigger to use when UPS goes on battery", yaml);
        Assert.Contains("ConnectionType: FromSnmpServer", yaml);
        Assert.Contains("AfterXMinutes: 11", yaml);
        Assert.Contains("HostName: 127.0.0.2", yaml);
        Assert.Contains("AuthenticationType: Sha256", yaml);
        Assert.Contains("PrivacyType: Aes192", yaml);
        Assert.Contains("Version: V3", yaml);
        Assert.DoesNotContain("auth2", yaml);
        Assert.DoesNotContain("public1", yaml);
        Assert.DoesNotContain(upses[0].V1V2Connection.PublicCommunityString!, yaml);
    }

    /// <summary>
    /// Each value sits one step outside its range, and the ShutdownType is Immediately, so the
    /// ranges are checked whatever shutdown type is chosen.
    /// </summary>
    [Theory]
    [InlineData("AfterXMinutes: 0", "Valid range is 1-120")]
    [InlineData("BatteryCapacityPercent: 100", "Valid range is 2-99")]
    [InlineData("BatteryTimeRemainingMinutes: 1", "Valid range is 2-120")]
    public void AnOutOfRangeValueIsRefusedAndNothingIsSaved(string value, string message)
    {
        // A null stands for no stored file, so the final comparison also catches a refused import
        // that would otherwise create one.
        var before = File.Exists(ConfigurationClient.ConfigurationFilePath) ? File.ReadAllText(ConfigurationClient.ConfigurationFilePath) : null;

        var output = Import($"PowerAssistShutdownConditionsSection:\n  ShutdownType: Immediately\n  {value}\n");

        Assert.Contains("Validation Failure", output);
        Assert.Contains(message, output);
        Assert.Equal(before, File.Exists(ConfigurationClient.ConfigurationFilePath) ? File.ReadAllText(ConfigurationClient.ConfigurationFilePath) : null);
    }

    [Fact]
    public void TheRemoteOfflineDelayIsCheckedOnlyForARemoteServerWithOfflineShutdown()
    {
        const string section = "PowerAssistShutdownConditionsSection:\n  ShutdownIfRemotePowerAssistIsOffline: true\n  ShutdownDelayInSecondsIfRemotePowerAssistIsOffline: 5\n";

        // A 5-second delay is below 10-300. It is refused when the connection is FromRemoteServer,
        // but accepted with FromUsb, where the delay is not checked.
        Assert.Contains("Valid range is 10-300", Import("PowerAssistConnectionSection:\n  ConnectionType: FromRemoteServer\n" + section));
        Assert.Contains("successfully imported", Import("PowerAssistConnectionSection:\n  ConnectionType: FromUsb\n" + section));
    }

    [Fact]
    public void AKeyLeftOutKeepsTheStoredValue()
    {
        // The second import leaves out BatteryCapacityPercent, so 42 must survive from the first;
        // an import merges into the stored values instead of replacing the whole section.
        Import("PowerAssistShutdownConditionsSection:\n  ShutdownType: BatteryCapacity\n  BatteryCapacityPercent: 42\n");
        Import("PowerAssistShutdownConditionsSection:\n  ShutdownType: BatteryCapacity\n  AfterXMinutes: 9\n");

        var stored = new ConfigurationClient(false).Configuration.Shutdown;
        Assert.Equal(42, stored.BatteryCapacityPercent);
        Assert.Equal(9, stored.AfterXMinutes);
    }

    [Fact]
    public void AFileThatIsNotYamlIsReportedAsAParsingErrorAndFails()
    {
        // A fresh folder avoids clashing names, and the space and square brackets in the file name
        // check that the path is reported exactly as given.
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings [copy].yaml");
        File.WriteAllText(file, "PowerAssistShutdownConditionsSection: [unclosed\n");

        var (exitCode, output) = Utility.Run("config", file, "--import");

        Assert.Contains("Error Parsing " + file, output);
        // A parse failure exits with exactly 1, not merely a nonzero code.
        Assert.Equal(1, exitCode);
    }
}
