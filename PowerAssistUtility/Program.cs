/*
 * Entry point that builds a Spectre command-line app with three commands: console, export and
 * config. Each command is bound to a command class, with a description and an example for the help
 * text. The version shown combines the fixed version constant with the entry assembly's
 * informational version.
 */
using System.Reflection;
using Lorlara.PowerAssist;
using PowerAssistUtility.Commands.Commands;
using Spectre.Console.Cli;

namespace PowerAssistUtility
{
    class Program
    {
        static int Main(string[] args)
        {
            // If the assembly or attribute is missing, the value is empty. The version then reads
            // "Power Assist Utility 2.0.0 ()".
            var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? string.Empty;

            var commandApp = new CommandApp();
            commandApp.Configure(config =>
            {
                config.Settings.ApplicationName = "PowerAssistUtility";
                config.Settings.ApplicationVersion = $"Power Assist Utility {AltariaVersion.AltariaVersionNumber} ({version})";
                // When this is set, the help output lists each option's default value.
                config.Settings.ShowOptionDefaultValues = true;

                // The example is only shown in help; it is not parsed or run at startup.
                config.AddCommand<ConsoleCommand>("console")
                    .WithDescription("Sends all UPS Monitoring Data to the console window")
                    .WithExample(new[] { "console", "--seconds", "5" });

                config.AddCommand<ExportCommand>("export")
                    .WithDescription("Exports all UPS Monitoring Data to a file and optionally, the console window")
                    .WithExample(new[] { "export", "<filename>", "--tee", "--append", "--seconds", "5" });

                config.AddCommand<ConfigCommand>("config")
                    .WithDescription("Imports or Exports the monitoring configuration settings")
                    .WithExample(new[] { "config", "<configfile>", "--export", "--import", "--publiccommunitystring1", "communitystring1", 
                        "--publiccommunitystring2", "communitystring2", "--authenticationsecret1", "authenticationsecret1", "--authenticationsecret2", "authenticationsecret2",
                        "--privacysecret1", "privacysecret1", "--privacysecret2", "privacysecret2", "--username1", "username1", "--username2", "username2" });
            });

            // Parsing, settings validation and command dispatch all happen inside Run; its exit
            // code is the process's exit code.
            return commandApp.Run(args);
        }
    }
}
