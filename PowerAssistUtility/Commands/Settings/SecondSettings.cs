/*
 * Base settings holding the optional refresh interval in seconds, inherited by the console and
 * export settings.
 */
using System.ComponentModel;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Settings
{
    internal class SecondSettings : CommandSettings
    {
        [Description("How often to refresh the values in seconds. If not specified, the values will only be retrieved once and not refreshed")]
        [CommandOption("-s|--seconds", IsHidden = false)]
        public int? Seconds { get; set; }
        
        /// <summary>
        /// An omitted interval passes, and a given one must be positive. For example, "-s 5"
        /// passes, while "-s 0" or "-s -3" returns the error.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (Seconds == null) 
                return ValidationResult.Success();

            return Seconds.Value <= 0 ? ValidationResult.Error("The value for seconds must be greater than 0") : ValidationResult.Success();
        }
    }
}
