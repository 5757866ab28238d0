// Stand-in for the PowerAssist event service's MQTT broker: an MQTTnet server on 127.0.0.1.
//   dotnet run --project stubs/MqttBroker -- [port]      (default 8211)
using System.Net;
using MQTTnet.Server;

namespace MqttBroker;

public static class Broker
{
    public static async Task<MqttServer> StartAsync(int port)
    {
        var factory = new MqttServerFactory();
        var options = factory.CreateServerOptionsBuilder()
            .WithDefaultEndpoint()
            .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
            .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
            .WithDefaultEndpointPort(port)
            .Build();
        var server = factory.CreateMqttServer(options);
        await server.StartAsync();
        return server;
    }

    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 8211;
        using var server = await StartAsync(port);
        Console.WriteLine($"MQTT broker on 127.0.0.1:{port}; Ctrl-C stops it");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
        await server.StopAsync();
    }
}
