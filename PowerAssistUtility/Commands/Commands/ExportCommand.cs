/*
 * Polls a local monitoring server for UPS device information and exports each successful reading
 * as indented JSON, optionally echoing it in colour to the console. ExecuteAsync runs Export under
 * a status spinner. Export reads once when Seconds is null, or repeatedly at that interval.
 * WriteMonitoringDataToFile rewrites the whole file as a JSON array, which first takes in the
 * file's existing entries when Append is set.
 */
using Lorlara.PowerAssist.Contracts.Data;
using PowerAssistUtility.Commands.Settings;
using PowerAssistUtility.Data;
using Spectre.Console;
using Spectre.Console.Cli;
using Spectre.Console.Json;
using Ups.MonitoringClient.Monitoring;
using System.Text.Json;

namespace PowerAssistUtility.Commands.Commands;

internal class ExportCommand : CommandBase<ExportSettings>
{
   public override async Task<int> ExecuteAsync(CommandContext context, ExportSettings settings)
   {
      await AnsiConsole.Status()
      .Spinner(Spinner.Known.Dots)
      .SpinnerStyle(Style.Parse("cyan bold"))
      .StartAsync(settings.Seconds == null ? $"Exporting..." : $"Exporting...Press CTL-C to stop", async ctx => await Export(context, settings));

      // Always returns 0, since read and file errors are reported on the console rather than
      // through the exit code.
      return 0;
   }

   private static async Task Export(CommandContext context, ExportSettings settings)
   {
      using var client = new MonitoringServerClient("localhost", 8210, 5);
      while (true)
      {
         var response = await client.UpsDeviceInformationAsync();
         if (response.Succeeded)
         {
            var exportMonitoringData = new ExportMonitoringDataItem(response.Data);
            // Tee and Append are nullable, so only an explicit true turns them on.
            if (settings.Tee == true)
            {
               var jsonToWrite = JsonSerializer.Serialize(exportMonitoringData, new JsonSerializerOptions { WriteIndented = true });
               // Without Append the console is cleared, so only the latest reading stays on
               // screen.
               if (settings.Append != true)
               {
                  AnsiConsole.Clear();
               }
               AnsiConsole.Console.Write(new JsonText(jsonToWrite)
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
            if (settings.ExportFileName == null)
            {
               // With no file name, export ends after the first successful read, whatever Seconds
               // holds.
               return;
            }
            await WriteMonitoringDataToFile(exportMonitoringData, settings);
         }
         else
         {
            AnsiConsole.WriteLine("No Data Recieved");
         }

         // A null Seconds means one export; otherwise the loop blocks for Seconds times 1000
         // milliseconds (5 gives 5000) before reading again.
         if (settings.Seconds == null)
         {
            AnsiConsole.Write(new Panel($"Export to {Markup.Escape(settings.ExportFileName)} completed").Border(BoxBorder.Rounded));
            break;
         }
         Thread.Sleep(settings.Seconds.Value * 1000);
      }
   }

   private static async Task WriteMonitoringDataToFile(ExportMonitoringDataItem exportMonitoringData, ExportSettings settings)
   {
      List<ExportMonitoringDataItem> monitoringDataToWrite = new();

      // Append needs the existing file to hold a JSON array of items, so each run adds one entry
      // to it.
      if (settings.Append == true && File.Exists(settings.ExportFileName))
      {
         try
         {
            await using FileStream existingFileStream = File.OpenRead(settings.ExportFileName!);
            monitoringDataToWrite = await JsonSerializer.DeserializeAsync<List<ExportMonitoringDataItem>>(existingFileStream);
            await existingFileStream.DisposeAsync();
         }
         catch (Exception ex)
         {
            // Reports the inner exception's message when there is one, and leaves the file
            // unchanged.
            var errorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            WriteValidationErrorMessage($"Unable to append to {settings.ExportFileName}. Error: {errorMessage}");
            return;
         }
         // A file whose content is JSON null deserializes to null, so an empty list takes its
         // place.
         if (monitoringDataToWrite == null)
         {
            monitoringDataToWrite = new();
         }
      }

      monitoringDataToWrite.Add(exportMonitoringData);

      var fileName = settings.ExportFileName!;
      // The whole list overwrites the file, so the file always holds one complete array.
      var contents = JsonSerializer.Serialize(monitoringDataToWrite, new JsonSerializerOptions { WriteIndented = true });
      await File.WriteAllTextAsync(fileName, contents);
   }
}
