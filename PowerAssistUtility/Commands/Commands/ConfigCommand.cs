/*
 * Imports or exports the stored UPS settings as YAML, depending on the Export flag. Import reads
 * the file named in the settings and deserializes it. It checks value ranges with
 * ValidateConfiguration, copies every value present onto the ConfigurationClient's configuration,
 * and passes SNMP names and secrets taken from the command settings through UpsRsa.Encrypt before
 * calling Save. Export copies the stored configuration into the same YAML shape and overwrites the
 * file. Validation must run before any assignment, so a rejected file leaves the stored
 * configuration untouched.
 */
using System.Diagnostics.CodeAnalysis;
using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration;
using Lorlara.PowerAssist.Configuration.Data;
using PowerAssistUtility.Commands.Settings;
using PowerAssistUtility.Data;
using Spectre.Console;
using Spectre.Console.Cli;
using YamlDotNet.Core;
using YamlDotNet.Serialization;

namespace PowerAssistUtility.Commands.Commands;

/// <summary>
/// This command allows a user to read or write the UPS configuration
/// via YAML configuration file.
/// </summary>
// ReSharper disable once ClassNeverInstantiated.Global
internal sealed class ConfigCommand : CommandBase<ConfigSettings>
{
    /// <summary>
    /// A true flag exports, while a null or false flag both import. The export path leaves
    /// succeeded true, so export can only signal failure by throwing.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, ConfigSettings settings)
    {
        var configClient = new ConfigurationClient(false);
        var succeeded = true;

        if (settings.Export == true)
        {
            await ExportConfigurationDataAsYamlAsync(configClient, settings);
        }
        else
        {
            succeeded = await ImportConfigurationDataAsync(configClient, settings);
        }

        // Returns 0 on success and 1 after a failed validation or a YAML parse error.
        return succeeded ? 0 : 1;
    }

    private static async Task<bool> ImportConfigurationDataAsync(ConfigurationClient configClient, ConfigSettings settings)
    {
        // The file is read outside the try block, so a missing or unreadable file raises its I/O
        // exception to the caller instead of being reported as a parse error.
        var readConfigurationYaml = await File.ReadAllTextAsync(settings.ConfigurationFile!);

        try
        {
            // A default DeserializerBuilder matches YAML keys to property names as written and
            // raises a YamlException on keys it cannot map, which the catch below turns into a
            // false result.
            var deserializer = new DeserializerBuilder().Build();

            var readConfiguration = deserializer.Deserialize<PowerAssistConfigurationItem>(readConfigurationYaml);

            // Validation runs before anything is assigned, so a file that fails any range check
            // returns false with the stored configuration neither changed nor saved.
            if (!ValidateConfiguration(readConfiguration, settings.ConfigurationFile!))
            {
                return false;
            }

            // Each setting is copied only when the YAML gives it a value, and a key left out keeps
            // what is already stored. For example, a file that holds only BatteryCapacityPercent:
            // 20 changes that one value and leaves AfterXMinutes as it was.
            if (readConfiguration.PowerAssistShutdownConditionsSection.AfterXMinutes.HasValue)
            {
                configClient.Configuration.Shutdown.AfterXMinutes =
                    readConfiguration.PowerAssistShutdownConditionsSection.AfterXMinutes.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.BatteryCapacityPercent.HasValue)
            {
                configClient.Configuration.Shutdown.BatteryCapacityPercent =
                    readConfiguration.PowerAssistShutdownConditionsSection.BatteryCapacityPercent.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.BatteryTimeRemainingMinutes.HasValue)
            {
                configClient.Configuration.Shutdown.BatteryTimeRemainingMinutes =
                    readConfiguration.PowerAssistShutdownConditionsSection.BatteryTimeRemainingMinutes.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.EnableScriptedShutdown.HasValue)
            {
                configClient.Configuration.Shutdown.EnableScriptedShutdown = readConfiguration
                    .PowerAssistShutdownConditionsSection.EnableScriptedShutdown.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.MaintenanceModeActive.HasValue)
            {
                configClient.Configuration.Shutdown.MaintenanceModeActive =
                    readConfiguration.PowerAssistShutdownConditionsSection.MaintenanceModeActive.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.ScriptedShutdownFilePath != null)
            {
                configClient.Configuration.Shutdown.ScriptedShutdownFilePath =
                    readConfiguration.PowerAssistShutdownConditionsSection.ScriptedShutdownFilePath;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.ShutdownIfAllUpsLosesPower.HasValue)
            {
                configClient.Configuration.Shutdown.ShutdownIfAllUpsLosesPower = readConfiguration
                    .PowerAssistShutdownConditionsSection.ShutdownIfAllUpsLosesPower.Value;
            }

            // The host name sits in the connection section of the YAML but is stored under the
            // client connection settings, next to the two offline values below.
            if (readConfiguration.PowerAssistConnectionSection.RemoteServerHostName != null)
            {
                configClient.Configuration.ServerConnection.ClientConnection.RemoteServerHostName = readConfiguration
                    .PowerAssistConnectionSection.RemoteServerHostName;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.ShutdownIfRemotePowerAssistIsOffline
                .HasValue)
            {
                configClient.Configuration.ServerConnection.ClientConnection
                        .ShutdownIfRemotePowerAssistIsOffline =
                    readConfiguration.PowerAssistShutdownConditionsSection.ShutdownIfRemotePowerAssistIsOffline.Value;
            }

            // The YAML name ShutdownDelayInSecondsIfRemotePowerAssistIsOffline maps to the stored
            // RemotePowerAssistOfflineMaxTimeInSeconds, and export reverses the same pairing.
            if (readConfiguration.PowerAssistShutdownConditionsSection
                .ShutdownDelayInSecondsIfRemotePowerAssistIsOffline.HasValue)
            {
                configClient.Configuration.ServerConnection.ClientConnection
                        .RemotePowerAssistOfflineMaxTimeInSeconds =
                    readConfiguration.PowerAssistShutdownConditionsSection
                        .ShutdownDelayInSecondsIfRemotePowerAssistIsOffline.Value;
            }

            if (readConfiguration.PowerAssistShutdownConditionsSection.ShutdownType.HasValue)
            {
                configClient.Configuration.Shutdown.ShutdownType =
                    readConfiguration.PowerAssistShutdownConditionsSection.ShutdownType.Value;
            }

            // Unlike the optional values above, the connection type is written on every import,
            // because each case either assigns it or throws.
            switch (readConfiguration.PowerAssistConnectionSection.ConnectionType)
            {
                case PowerAssistConnectionSection.ConnectionTypes.FromUsb:
                {
                    configClient.Configuration.ServerConnection.ConnectionType =
                        ServerConnectionTypes.UsbConnectedServer;
                    break;
                }
                case PowerAssistConnectionSection.ConnectionTypes.FromRemoteServer:
                {
                    configClient.Configuration.ServerConnection.ConnectionType =
                        ServerConnectionTypes.RemotePowerAssist;
                    break;
                }
                case PowerAssistConnectionSection.ConnectionTypes.FromWireless:
                {
                    configClient.Configuration.ServerConnection.ConnectionType =
                        ServerConnectionTypes.WirelessDeviceConnection;
                    break;
                }
                case PowerAssistConnectionSection.ConnectionTypes.FromSnmpServer:
                {
                    configClient.Configuration.ServerConnection.ConnectionType =
                        ServerConnectionTypes.SnmpConnection;
                    // The stored SNMP list is replaced only when the YAML lists at least one UPS,
                    // so an empty or absent SnmpUpses section keeps the stored list.
                    if (readConfiguration.PowerAssistConnectionSection.SnmpUpses?.Keys.Count > 0)
                    {
                        // Host, port, version and the V3 algorithm types come from the YAML, in
                        // the dictionary's enumeration order, and the enum casts rely on both enum
                        // types sharing numeric values. V1V2 settings start empty because
                        // community strings are not read from the file.
                        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses = readConfiguration
                            .PowerAssistConnectionSection.SnmpUpses?.Values
                            .Select(s => new SnmpUpsConfigItem
                            {
                                HostName = s.HostName,
                                V1V2Connection = new SnmpV1V2ConnectionConfigItem(),
                                V3Connection = new SnmpV3ConnectionConfigItem
                                {
                                    AuthenticationType = (SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes)s.V3Connection.AuthenticationType,
                                    PrivacyType = (SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes)s.V3Connection.PrivacyType
                                },
                                Port = s.Port,
                                SnmpVersion = (SnmpUpsConfigItem.SnmpVersionTypes)s.Version
                            })
                            .ToList();

                        // Community strings, V3 user names and secrets come from the command
                        // settings rather than the YAML, and each is passed through UpsRsa.Encrypt
                        // before being stored. Only the first two list entries receive them, so a
                        // third UPS in the file would be stored without any.
                        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[0].V1V2Connection
                                .PublicCommunityString =
                            UpsRsa.Encrypt(settings.PublicCommunityString1!);

                        // The second community string applies only when a second UPS was listed.
                        if (configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses.Count > 1)
                        {
                            configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[1].V1V2Connection
                                    .PublicCommunityString =
                                UpsRsa.Encrypt(settings.PublicCommunityString2!);
                        }

                        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[0].V3Connection
                                .AuthenticationSecret =
                            UpsRsa.Encrypt(settings.AuthenticationSecret!);

                        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[0].V3Connection
                                .PrivacySecret =
                            UpsRsa.Encrypt(settings.PrivacySecret!);

                        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[0].V3Connection.UserName =
                            UpsRsa.Encrypt(settings.SnmpUserName!);

                        // The second UPS takes its own V3 user name and secrets.
                        if (configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses.Count > 1)
                        {
                            configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[1].V3Connection
                                    .AuthenticationSecret =
                                UpsRsa.Encrypt(settings.AuthenticationSecret2!);

                            configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[1].V3Connection
                                    .PrivacySecret =
                                UpsRsa.Encrypt(settings.PrivacySecret2!);

                            configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses[1].V3Connection
                                    .UserName =
                                UpsRsa.Encrypt(settings.SnmpUserName2!);
                        }
                    }

                    break;
                }
                default:
                    // ArgumentOutOfRangeException is not a YamlException, so it escapes this
                    // method and Save is never reached.
                    throw new ArgumentOutOfRangeException(
                        $"Unknown Connection Type {readConfiguration.PowerAssistConnectionSection.ConnectionType}");
            }

            // Save runs only after every assignment has succeeded, so a failure anywhere above
            // leaves the persisted configuration as it was.
            configClient.Save();

            // Markup.Escape keeps square brackets in the path from being read as Spectre markup.
            AnsiConsole.Write(
                new Panel("Configuration data was successfully imported from " +
                          Markup.Escape(settings.ConfigurationFile!)).Border(BoxBorder.Rounded));
            return true;
        }
        catch (YamlException yamlException)
        {
            // Parse errors are reported together with the file name instead of being thrown.
            WriteParsingException(yamlException, settings.ConfigurationFile!);
            return false;
        }
    }

    // ReSharper disable once CyclomaticComplexity
    /// <summary>
    /// We have to validate the configuration file on our own. The values
    /// from that file have to be within the ranges of the JSON configuration
    /// file of what is read from the UPS hardware.
    /// </summary>
    private static bool ValidateConfiguration([NotNull] PowerAssistConfigurationItem configuration,
        [NotNull] string configurationFilename)
    {
        // Every check runs even after one fails, so a single call reports every out-of-range value
        // instead of stopping at the first.
        var valid = true;

        // A YAML file with no document content deserializes to null, which is reported through the
        // parse error path rather than as a validation message.
        if (configuration == null)
        {
            WriteParsingException(new Exception("Unable to read in configuration file"),
                configurationFilename);

            return false;
        }

        // These validations are our own imposed rules.
        // These could not be done with built-in YAML or JSON capabilities.
        if (configuration.PowerAssistShutdownConditionsSection.AfterXMinutes < 1 ||
            configuration.PowerAssistShutdownConditionsSection.AfterXMinutes > 120)
        {
            // The comparisons are lifted over nullable values, so a key missing from the YAML
            // compares false on both sides and passes. Only a given value outside 1-120, such as 0
            // or 121, reaches this message.
            WriteValidationErrorMessage(
                $"Invalid value of {configuration.PowerAssistShutdownConditionsSection.AfterXMinutes} specified for AfterXMinutes. Valid range is 1-120");
            valid = false;
        }

        // These validations are our own imposed rules.
        // These could not be done with built-in YAML or JSON capabilities.
        if (configuration.PowerAssistShutdownConditionsSection.BatteryCapacityPercent < 2 ||
            configuration.PowerAssistShutdownConditionsSection.BatteryCapacityPercent > 99)
        {
            // The bounds are inclusive: 2 and 99 pass, while 1 and 100 fail.
            WriteValidationErrorMessage(
                $"Invalid value of {configuration.PowerAssistShutdownConditionsSection.BatteryCapacityPercent} specified for BatteryCapacityPercent. Valid range is 2-99");
            valid = false;
        }

        // These validations are our own imposed rules.
        // These could not be done with built-in YAML or JSON capabilities.
        if (configuration.PowerAssistShutdownConditionsSection.BatteryTimeRemainingMinutes < 2 ||
            configuration.PowerAssistShutdownConditionsSection.BatteryTimeRemainingMinutes > 120)
        {
            WriteValidationErrorMessage(
                $"Invalid value of {configuration.PowerAssistShutdownConditionsSection.BatteryTimeRemainingMinutes} specified for BatteryTimeRemainingMinutes. Valid range is 2-120");
            valid = false;
        }

        // The delay range matters only for a remote server connection whose offline shutdown is
        // set to true, and a null delay matches neither pattern and passes. For example,
        // FromRemoteServer with true and 5 fails, while FromUsb with 5 passes.
        if (configuration.PowerAssistConnectionSection.ConnectionType ==
            PowerAssistConnectionSection.ConnectionTypes.FromRemoteServer &&
            configuration.PowerAssistShutdownConditionsSection.ShutdownIfRemotePowerAssistIsOffline == true &&
            configuration.PowerAssistShutdownConditionsSection.ShutdownDelayInSecondsIfRemotePowerAssistIsOffline is
                < 10 or > 300)
        {
            WriteValidationErrorMessage(
                $"Invalid value of {configuration.PowerAssistShutdownConditionsSection.ShutdownDelayInSecondsIfRemotePowerAssistIsOffline} specified for ShutdownDelayInSecondsIfRemotePowerAssistIsOffline. Valid range is 10-300");
            valid = false;
        }

        return valid;
    }

    private static async Task ExportConfigurationDataAsYamlAsync(ConfigurationClient configClient,
        ConfigSettings settings)
    {
        // Every shutdown value and the remote host name are copied whatever the connection type,
        // so the exported file holds the full stored state of these settings.
        var exportConfiguration = new PowerAssistConfigurationItem
        {
            PowerAssistShutdownConditionsSection = new Data.Configuration.PowerAssistShutdownConditionsSection
            {
                AfterXMinutes = configClient.Configuration.Shutdown.AfterXMinutes,
                BatteryCapacityPercent = configClient.Configuration.Shutdown.BatteryCapacityPercent,
                BatteryTimeRemainingMinutes = configClient.Configuration.Shutdown.BatteryTimeRemainingMinutes,
                EnableScriptedShutdown = configClient.Configuration.Shutdown.EnableScriptedShutdown,
                MaintenanceModeActive = configClient.Configuration.Shutdown.MaintenanceModeActive,
                ScriptedShutdownFilePath = configClient.Configuration.Shutdown.ScriptedShutdownFilePath,
                ShutdownIfAllUpsLosesPower = configClient.Configuration.Shutdown.ShutdownIfAllUpsLosesPower,
                ShutdownType = configClient.Configuration.Shutdown.ShutdownType,
                ShutdownIfRemotePowerAssistIsOffline = configClient.Configuration.ServerConnection.ClientConnection
                    .ShutdownIfRemotePowerAssistIsOffline,
                ShutdownDelayInSecondsIfRemotePowerAssistIsOffline = configClient.Configuration.ServerConnection
                    .ClientConnection.RemotePowerAssistOfflineMaxTimeInSeconds
            },
            PowerAssistConnectionSection = new PowerAssistConnectionSection
            {
                RemoteServerHostName = configClient.Configuration.ServerConnection.ClientConnection
                    .RemoteServerHostName,
                ConnectionType = PowerAssistConnectionSection.ConnectionTypes.FromUsb
            }
        };

        // ConnectionType starts as FromUsb and is replaced by the checks below, so any stored type
        // other than remote, wireless or SNMP exports as FromUsb.
        if (configClient.Configuration.ServerConnection.ConnectionType == ServerConnectionTypes.RemotePowerAssist)
        {
            exportConfiguration.PowerAssistConnectionSection.ConnectionType =
                PowerAssistConnectionSection.ConnectionTypes.FromRemoteServer;
        }

        if (configClient.Configuration.ServerConnection.ConnectionType ==
            ServerConnectionTypes.WirelessDeviceConnection)
        {
            exportConfiguration.PowerAssistConnectionSection.ConnectionType =
                PowerAssistConnectionSection.ConnectionTypes.FromWireless;
        }

        // Wireless hosts are keyed Ups 1, Ups 2 and so on in HostNames order, because the
        // post-increment yields 1 for the first host. They are exported for every connection type,
        // not only wireless.
        var wirelessIndex = 1;

        exportConfiguration.PowerAssistConnectionSection.WirelessUpses = new Dictionary<string, WirelessConnectionConfigurationItem>();

        configClient.Configuration.ServerConnection.WirelessConnection.HostNames.ForEach(h =>
            exportConfiguration.PowerAssistConnectionSection.WirelessUpses.Add($"Ups {wirelessIndex++}", new WirelessConnectionConfigurationItem
            {
                HostName = h
            }));


        if (configClient.Configuration.ServerConnection.ConnectionType == ServerConnectionTypes.SnmpConnection)
        {
            exportConfiguration.PowerAssistConnectionSection.ConnectionType =
                PowerAssistConnectionSection.ConnectionTypes.FromSnmpServer;
        }

        var upsIndex = 1;

        exportConfiguration.PowerAssistConnectionSection.SnmpUpses = new Dictionary<string, SnmpConnectionConfigurationItem>();

        // SNMP entries are keyed the same way, but only host, port, version and the V3 algorithm
        // types are written. The V1V2 block stays empty and no user names or secrets are exported,
        // so an import needs them supplied again through the command settings.
        configClient.Configuration.ServerConnection.SnmpConnection.SnmpUpses.ForEach(s =>
            exportConfiguration.PowerAssistConnectionSection.SnmpUpses.Add($"Ups {upsIndex++}", new SnmpConnectionConfigurationItem
            {
                V1V2Connection = new SnmpV1V2ConnectionConfigurationItem
                {
                },
                V3Connection = new SnmpV3ConnectionConfigurationItem
                {
                    PrivacyType = (SnmpV3ConnectionConfigurationItem.PrivacyTypes)s.V3Connection.PrivacyType,
                    AuthenticationType = (SnmpV3ConnectionConfigurationItem.AuthenticationTypes)s.V3Connection.AuthenticationType
                },
                HostName = s.HostName,
                Port = s.Port,
                Version = (SnmpConnectionConfigurationItem.SnmpVersionTypes)s.SnmpVersion
            }));

        // WithIndentedSequences indents list items beneath their parent key.
        var serializerBuilder = new SerializerBuilder()
            .WithIndentedSequences();

        // WriteAllTextAsync creates the file or overwrites it completely.
        await File.WriteAllTextAsync(settings.ConfigurationFile!,
            serializerBuilder.Build().Serialize(exportConfiguration));

        AnsiConsole.Write(
            new Panel("Configuration data was successfully exported to " + Markup.Escape(settings.ConfigurationFile!)).Border(
                BoxBorder.Rounded));
    }
}
