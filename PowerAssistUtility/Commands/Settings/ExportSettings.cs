/*
 * Settings for the export command: a required positional output path and optional tee and append
 * flags, on top of the inherited refresh interval and its check.
 */
using System.ComponentModel;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Settings
{
    internal class ExportSettings : SecondSettings
    {
        [Description("The full path of where to export the UPS Monitoring Data")]
        [CommandArgument(0, "<filename>")]
        public string ExportFileName { get; set; }
        
        /// <summary>
        /// Both flags are nullable, so null means the flag was not given.
        /// </summary>
        [CommandOption("--tee")]
        [Description("If specified, then UPS Monitoring Data will also be sent to the console window")]
        public bool? Tee { get; set; }
        
        [CommandOption("--append")]
        [Description("If specified, then UPS Monitoring Data will be appended to the export file and console window (if --tee specified)")]
        public bool? Append { get; set; }
    }
}
