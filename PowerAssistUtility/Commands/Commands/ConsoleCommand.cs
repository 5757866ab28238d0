/*
 * Reads UPS device information from the monitoring server at localhost port 8210 and prints it to
 * the console as colored, indented JSON. When Seconds is null it prints once and returns.
 * Otherwise it clears the screen, prints and sleeps that many seconds in a loop that ends only
 * when the process stops.
 */
using Lorlara.PowerAssist.Contracts.Data;
using Ups.MonitoringClient.Monitoring;
using PowerAssistUtility.Commands.Settings;
using PowerAssistUtility.Data;
using Spectre.Console;
using Spectre.Console.Cli;
using Spectre.Console.Json;
using System.Text.Json;

namespace PowerAssistUtility.Commands.Commands;

/// <summary>
/// This command allows a user to log monitoring data
/// to the console output in JSON format
/// </summary>
// ReSharper disable once ClassNeverInstantiated.Global
internal sealed class ConsoleCommand : CommandBase<ConsoleSettings>
{
    /// <summary>
    /// Export blocks on the monitoring call, so this method finishes synchronously and returns 0
    /// even when no data arrived.
    /// </summary>
    public override async Task<int> ExecuteAsync(CommandContext context, ConsoleSettings settings)
    {
        Export(context, settings);

        return 0;
    }

    private static void Export(CommandContext context, ConsoleSettings settings)
    {
        using var client = new MonitoringServerClient("localhost", 8210,5);

        while (true)
        {
            // Result blocks the calling thread until the response arrives.
            var monitoringResponse = client.UpsDeviceInformationAsync().Result;
            // Only a Succeeded value of exactly true prints data, and anything else prints the
            // no-data message.
            if (monitoringResponse.Succeeded == true)
            {
                var data = JsonSerializer.Serialize(new ExportMonitoringDataItem(monitoringResponse.Data!),
                    new JsonSerializerOptions { WriteIndented = true });

                // Clearing happens only in repeat mode, so each refresh replaces the previous
                // output instead of scrolling.
                if (settings.Seconds != null)
                {
                    AnsiConsole.Clear();
                }

                AnsiConsole.Console.Write(
                    new Spectre.Console.Json.JsonText(data)
                        .BracesColor(Color.Red)
                        .BracketColor(Color.Green)
                        .ColonColor(Color.Blue)
                        .CommaColor(Color.Red)
                        .StringColor(Color.Cyan1)
                        .NumberColor(Color.Cyan2)
                        .BooleanColor(Color.Red)
                        .NullColor(Color.Green)
                        .MemberColor(Color.Aqua));

                AnsiConsole.Console.WriteLine();

            }
            else
            {
                AnsiConsole.WriteLine("No Data Received");
            }

            if (settings.Seconds == null) { break; }

            // Seconds is converted to milliseconds, so 5 gives a 5000 ms pause.
            Thread.Sleep((int)settings.Seconds * 1000); // Sleep for N seconds                
        }
    }
}
