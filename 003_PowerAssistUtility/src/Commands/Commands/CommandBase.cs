using PowerAssistUtility.Commands.Settings;
using Spectre.Console;
using Spectre.Console.Cli;

namespace PowerAssistUtility.Commands.Commands
{
    /// <summary>
    /// Shared console error output for the async commands.
    /// </summary>
    internal abstract class CommandBase<TSettings>: AsyncCommand<TSettings> where TSettings: CommandSettings
    {
        protected static void WriteValidationErrorMessage(string errorMessage)
        {
            // The message goes into Spectre markup unescaped, so square brackets in it are read as
            // markup.
            AnsiConsole.Write(new Markup($"[bold red]Validation Failure[/] - [bold yellow]{errorMessage}[/]{Environment.NewLine}"));
        }
        
        protected static void WriteParsingException(Exception e, string configurationFile)
        {
            // When there is an inner exception, the outer message leads the output and the inner
            // message supplies the detail.
            Markup outputMessage = e.InnerException == null
                ? new Markup($"[bold red]Error Parsing {configurationFile}[/] - [bold yellow]{e.Message}[/]")
                : new Markup($"[bold red]{e.Message} of {configurationFile}[/] - [bold yellow]{e.InnerException?.Message}[/]");

            AnsiConsole.Write(outputMessage);
        }
    }
}
