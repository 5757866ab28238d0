/*
 * Command-line settings for importing or exporting the configuration file. They hold a positional
 * file path, two flags for the direction and optional per-UPS SNMP credentials given as pairs for
 * a first and second device. Validate runs before the command and returns the first rule broken.
 * Each rule tests options against null or empty rather than their values, so any given flag counts
 * as specified.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Settings
{
    internal sealed class ConfigSettings : CommandSettings
    {
        [Description("The full path for the configuration file")]
        [CommandArgument(0, "<configfile>")]
        public string ConfigurationFile { get; set; }

        /// <summary>
        /// Nullable, so Validate can tell an absent flag (null) from one that was given.
        /// </summary>
        [CommandOption("--export")]
        [Description("If specified, then the configuration data will be exported out to the ConfigurationFile")]
        public bool? Export { get; set; }

        [CommandOption("--import")]
        [Description("If specified, then the configuration data will be imported from the ConfigurationFile")]
        public bool? Import { get; set; }
        
        
        /// <summary>
        /// Each credential option comes in a pair for the first and second UPS. Validate accepts
        /// them only alongside --import.
        /// </summary>
        [CommandOption("--publiccommunitystring1")]
        [Description("The public community string to use when monitoring 1 UPS using a ConnectionType of FromSnmpServerV1V2. It will be encrypted when stored.")]
        public string? PublicCommunityString1 { get; set; }
        
        [CommandOption("--publiccommunitystring2")]
        [Description("The public community string to use if monitoring a 2nd UPS using a ConnectionType of FromSnmpServerV1V2. It will be encrypted when stored.")]
        public string? PublicCommunityString2 { get; set; }
        
        /// <summary>
        /// The option ends in 1 but binds to AuthenticationSecret; likewise --privacysecret1 binds
        /// to PrivacySecret and --username1 to SnmpUserName.
        /// </summary>
        [CommandOption("--authenticationsecret1")]
        [Description("The authentication secret to use if monitoring 1 UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? AuthenticationSecret { get; set; }

        [CommandOption("--authenticationsecret2")]
        [Description("The authentication secret to use if monitoring a 2nd UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? AuthenticationSecret2 { get; set; }
        
        [CommandOption("--privacysecret1")]
        [Description("The privacy secret to use if monitoring 1 UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? PrivacySecret { get; set; }

        [CommandOption("--privacysecret2")]
        [Description("The privacy secret to use if monitoring a 2nd UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? PrivacySecret2 { get; set; }
        
        [CommandOption("--username1")]
        [Description("The user name to use if monitoring 1 UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? SnmpUserName { get; set; }
        
        [CommandOption("--username2")]
        [Description("The user name to use if monitoring a 2nd UPS using a ConnectionType of FromSnmpServerV3. It will be encrypted when stored.")]
        public string? SnmpUserName2 { get; set; }
        
        /// <summary>
        /// The checks run in a fixed order and stop at the first failure. For example, "config
        /// f.yaml --export --username1 u" passes the first four checks and fails at the user-name
        /// check; "config f.yaml --import --username1 u" passes them all.
        /// </summary>
        public override Spectre.Console.ValidationResult Validate()
        {
            if (Export != null && Import != null)
            {
                return Spectre.Console.ValidationResult.Error("It is invalid to specify both --import and --export");
            }

            // Exactly one direction is required, so this check and the previous one together leave
            // only import or export.
            if (Export == null && Import == null)
            {
                return Spectre.Console.ValidationResult.Error("No --import or --export option has been specified. This option is required");
            }
            
            // string.IsNullOrEmpty treats an empty string like an absent option, so
            // --publiccommunitystring1 "" does not trip this check.
            if (Export != null && (!string.IsNullOrEmpty(PublicCommunityString1) || (!string.IsNullOrEmpty(PublicCommunityString2))))
            {
                return Spectre.Console.ValidationResult.Error("It is invalid to specify public community strings on an export");
            }
            
            if (Export != null && (!string.IsNullOrEmpty(AuthenticationSecret) || (!string.IsNullOrEmpty(AuthenticationSecret2))))
            {
                return Spectre.Console.ValidationResult.Error("It is invalid to specify authentication secret strings on an export");
            }
            
            if (Export != null && (!string.IsNullOrEmpty(PrivacySecret) || (!string.IsNullOrEmpty(PrivacySecret2))))
            {
                return Spectre.Console.ValidationResult.Error("It is invalid to specify privacy secret strings on an export");
            }
            
            if (Export != null && (!string.IsNullOrEmpty(SnmpUserName) || (!string.IsNullOrEmpty(SnmpUserName2))))
            {
                return Spectre.Console.ValidationResult.Error("It is invalid to specify user name strings on an export");
            }
            
            return Spectre.Console.ValidationResult.Success();
        }
    }
}
