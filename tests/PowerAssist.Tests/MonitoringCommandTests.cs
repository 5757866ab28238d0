using System.Text.Json;

namespace PowerAssist.Tests;

/// <summary>
/// Tests sharing this collection name never run in parallel, so no two of them hold port 8210 at
/// the same time.
/// </summary>
[Collection("Monitoring server port")]
public class MonitoringCommandTests
{
    private const string TwoUpses = """
        [ { "UpsUniqueIdentifier": "ups-a", "ModelNumber": "GXT4-1000", "Status": { "RemainingCapacityInPercent": 97, "OutputVoltages": { "Voltages": [ 120 ] } } },
          { "UpsUniqueIdentifier": "ups-b", "ModelNumber": "PST5-700", "UpsNotCommunicating": true } ]
        """;

    private static StandIn ServeTwoUpses()
    {
        var server = new StandIn(8210);
        server.Serve("api/PowerAssist", TwoUpses);
        return server;
    }

    [Fact]
    public void ConsolePrintsTheServedUpsesWithATimestamp()
    {
        using var server = ServeTwoUpses();

        var (exitCode, output) = Utility.Run("console");

        Assert.Equal(0, exitCode);
        Assert.Contains("MonitoringDataCollectionTimestamp", output);
        Assert.Contains("\"ups-a\"", output);
        Assert.Contains("\"PST5-700\"", output);
        Assert.Contains("\"RemainingCapacityInPercent\": 97", output);
    }

    [Fact]
    public void ConsoleWithSecondsRefreshesUntilStopped()
    {
        using var server = ServeTwoUpses();

        // The run is cut off after five seconds with a one-second refresh; more than two pieces
        // after the split means the timestamp was printed at least twice.
        var (_, output) = Utility.Run(TimeSpan.FromSeconds(5), "console", "-s", "1");

        Assert.True(output.Split("MonitoringDataCollectionTimestamp").Length > 2, output);
    }

    [Fact]
    public void ConsoleWithoutAServerSaysNoDataReceived()
    {
        Assert.Contains("No Data Received", Utility.Run("console").output);
    }

    [Fact]
    public void ExportWritesAListAndAppendAddsToIt()
    {
        using var server = ServeTwoUpses();
        var file = Path.Combine(server.DataFolder, "out.json");

        Utility.Run("export", file);
        var first = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        Assert.Equal(1, first.GetArrayLength());
        Assert.Equal("ups-a", first[0].GetProperty("DeviceMonitoringData")[0].GetProperty("UpsUniqueIdentifier").GetString());

        // --append adds a second entry holding both UPSes and --tee also prints it; the plain
        // export after it replaces the file with a one-entry list again.
        var (_, output) = Utility.Run("export", file, "--append", "--tee");
        Assert.Contains("\"PST5-700\"", output);
        var both = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
        Assert.Equal(2, both.GetArrayLength());
        Assert.Equal(2, both[1].GetProperty("DeviceMonitoringData").GetArrayLength());

        Utility.Run("export", file);
        Assert.Equal(1, JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetArrayLength());
    }

    [Fact]
    public void AppendingToAFileThatIsNotJsonIsReportedAndLeavesItUntouched()
    {
        using var server = ServeTwoUpses();
        var file = Path.Combine(server.DataFolder, "notes.txt");
        File.WriteAllText(file, "not json");

        var (_, output) = Utility.Run("export", file, "--append");

        Assert.Contains("Unable to append to", output);
        // A failed append must leave the file's text unchanged.
        Assert.Equal("not json", File.ReadAllText(file));

        // A JSON object is not a list; the error names the list type in square brackets.
        File.WriteAllText(file, "{ }");
        Assert.Contains("Unable to append to", Utility.Run("export", file, "--append").output);
        Assert.Equal("{ }", File.ReadAllText(file));
    }
}
