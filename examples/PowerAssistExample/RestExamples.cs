/*
 * Calls the monitoring service and a wireless device's REST service, and prints each result's Data
 * when it Succeeded and its Error otherwise. Monitoring creates and disposes its own client, while
 * Wireless takes a client from WirelessServerClientPool and leaves its lifetime to the pool.
 */
using Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request;
using Ups.MonitoringClient.Monitoring;

namespace PowerAssistExample;

internal static class RestExamples
{
    public static async Task Monitoring(string host, int port, Action<string, object?> print)
    {
        using var client = new MonitoringServerClient(host, port);
        var devices = await client.UpsDeviceInformationAsync();
        print("UpsDeviceInformationAsync", devices.Succeeded ? devices.Data : devices.Error);
        var maintenance = await client.IsInMaintenanceModeAsync();
        print("IsInMaintenanceModeAsync", maintenance.Succeeded ? maintenance.Data : maintenance.Error);
        var ping = await client.Ping();
        print("Ping", ping.Succeeded ? ping.Data : ping.Error);
    }

    public static async Task Wireless(string host, Action<string, object?> print)
    {
        WirelessServerClient.MessageLogger = Console.WriteLine;
        var client = WirelessServerClientPool.GetClient(host);
        var ups = await client.UpsDeviceInformationAsync();
        print("UpsDeviceInformationAsync", ups.Succeeded ? ups.Data : ups.Error);
        // This read runs before SetUpsName, so it shows the name left by the previous run.
        var name = await client.GetUpsName();
        print("GetUpsName", name.Succeeded ? name.Data : name.Error);
        // The name changes on every run to "Renamed " followed by the local time in the long time
        // pattern ("T").
        var renamed = await client.SetUpsName(new SetUpsNameRequest { Name = $"Renamed {DateTime.Now:T}" });
        print("SetUpsName", renamed.Succeeded ? renamed.Data : renamed.Error);
        var time = await client.GetDateTime();
        print("GetDateTime", time.Succeeded ? time.Data : time.Error);
    }
}
