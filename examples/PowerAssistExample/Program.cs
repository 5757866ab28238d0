// Example host of the PowerAssist libraries and plug-ins: each verb does what the PowerAssist
// service or app would do with one part.
//   dotnet run --project examples/PowerAssistExample -- <verb> [arguments]
using System.Text.Json;
using PowerAssistExample;

// Runs one example chosen by the first argument: each verb reads its own arguments by position,
// fills missing ones with defaults and passes the shared Print, which writes a title and indented
// JSON. No argument or an unknown verb prints the verb list.
var json = new JsonSerializerOptions { WriteIndented = true };
void Print(string title, object? value) => Console.WriteLine($"{title}: {JsonSerializer.Serialize(value, json)}");

// FirstOrDefault gives null when there are no arguments, which falls to the default case.
switch (args.FirstOrDefault())
{
    case "monitoring":
        // A missing port gives 8210; one that is not a number makes int.Parse throw.
        await RestExamples.Monitoring(args.ElementAtOrDefault(1) ?? "localhost", int.Parse(args.ElementAtOrDefault(2) ?? "8210"), Print);
        break;
    case "wireless":
        await RestExamples.Wireless(args.ElementAtOrDefault(1) ?? "localhost", Print);
        break;
    case "hid":
        HidExample.Run(args.ElementAtOrDefault(1) ?? "examples/PowerAssistExample/hid/gxt4.json", Print);
        break;
    case "snmp":
        // The snmp example gets every argument after the verb; with the verb alone the slice is
        // empty.
        SnmpExample.Run(args[1..], Print);
        break;
    case "events":
        // With the default 10 seconds, EventsExample publishes four times, 3 seconds apart, the
        // last followed by a 1-second wait.
        await EventsExample.Run(args.ElementAtOrDefault(1) ?? "127.0.0.1", int.Parse(args.ElementAtOrDefault(2) ?? "8211"), int.Parse(args.ElementAtOrDefault(3) ?? "10"), Print);
        break;
    case "db":
        DatabaseExample.Run(args.ElementAtOrDefault(1) ?? "powerassist.db", Print);
        break;
    case "ssdp":
        await SsdpExample.Run(Print);
        break;
    default:
        Console.WriteLine("""
            Verbs:
              monitoring [host] [port]     calls of MonitoringServerClient (default localhost 8210)
              wireless [host[:port]]       calls of WirelessServerClient (default localhost, port 443)
              hid [reports.json]           the HID plug-ins refine a stand-in device's data
              snmp poll|test <host> <port> v1 <community>
              snmp poll|test <host> <port> v3 <user> <authType> <authSecret> <privType> <privSecret>
              snmp discover <first address> <last address> <port> v1 <community>
              db [file]                    the PowerAssist database on SQLite (default powerassist.db)
              ssdp                         SSDP search for the dongles (only inside stubs/SsdpResponder/netns-run.sh)
              events [host] [port] [seconds]  publish a notification, print the events received (default 127.0.0.1 8211 10)
            """);
        break;
}
