using Microsoft.AspNetCore.Builder;
using PowerAssistServer;

namespace PowerAssist.Tests;

/// <summary>
/// The stand-in PowerAssist server / dongle on a loopback port, serving a data folder of its own.
/// </summary>
internal sealed class StandIn : IDisposable
{
    private readonly WebApplication _app;

    public StandIn(int port, bool dongle = false)
    {
        DataFolder = Directory.CreateTempSubdirectory("standin").FullName;
        _app = StandInServer.Build(port, DataFolder, dongle, request => Queries.Add(request.QueryString.Value));
        _app.StartAsync().Wait();
    }

    public string DataFolder { get; }

    /// <summary>
    /// The query string of each request, in the order they came.
    /// </summary>
    public List<string?> Queries { get; } = new();

    public void Serve(string resource, string json)
    {
        var file = Path.Combine(DataFolder, resource + ".json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, json);
    }

    public void Dispose() => _app.StopAsync().Wait();
}

/// <summary>
/// The utility's commands all reach the server on port 8210, so their tests run one at a time.
/// </summary>
[CollectionDefinition("Monitoring server port")]
public class MonitoringServerPort;
