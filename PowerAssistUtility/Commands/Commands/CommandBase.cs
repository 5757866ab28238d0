/*
 * Shared base for the tool's asynchronous commands, generic over their settings type. Derived
 * commands get two static helpers that print coloured Spectre markup to the console: one for a
 * validation failure and one for an error raised while parsing a configuration file. Both helpers
 * escape every text they insert.
 */
using PowerAssistUtility.Commands.Settings;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Commands
{
    internal abstract class CommandBase<TSettings>: AsyncCommand<TSettings> where TSettings: CommandSettings
    {
        protected static void WriteValidationErrorMessage(string errorMessage)
        {
            // The message is escaped, so square brackets in it are printed and not read as markup.
            AnsiConsole.Write(new Markup($"[bold red]Validation Failure[/] - [bold yellow]{Markup.Escape(errorMessage)}[/]{Environment.NewLine}"));
        }
        
        protected static void WriteParsingException(Exception e, string configurationFile)
        {
            // With an inner exception, the outer message names the failed step and the inner
            // message gives the detail; without one, the heading names only the file. Unlike the
            // validation helper, no newline is appended.
            Markup outputMessage = e.InnerException == null
                ? new Markup($"[bold red]Error Parsing {Markup.Escape(configurationFile)}[/] - [bold yellow]{Markup.Escape(e.Message)}[/]")
                : new Markup($"[bold red]{Markup.Escape(e.Message)} of {Markup.Escape(configurationFile)}[/] - [bold yellow]{Markup.Escape(e.InnerException.Message)}[/]");

            AnsiConsole.Write(outputMessage);
        }
    }
}
