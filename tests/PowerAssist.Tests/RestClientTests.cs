using System.Globalization;
using System.Web;
using Lorlara.PowerAssist.Configuration.Data;
using Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request;
using Ups.MonitoringClient.Monitoring;

namespace PowerAssist.Tests;

public class RestClientTests
{
    [Fact]
    public async Task MonitoringClientGetsAndPostsItsResourcesAndReportsAMissingOne()
    {
        using var server = new StandIn(18210);
        server.Serve("api/PowerAssist/IsInMaintenanceMode", "true");
        server.Serve("api/PowerAssist/DiscoverWirelessUpses", """["10.0.0.7","10.0.0.8"]""");
        using var client = new MonitoringServerClient("localhost", 18210, 5);

        var maintenance = await client.IsInMaintenanceModeAsync();
        var hosts = await client.DiscoverWirelessUpsesAsync();
        // Only two resources are served, so ReadingTypes gets a 404, which comes back as a failed
        // response carrying the code instead of an exception.
        var missing = await client.ReadingTypesAsync();
        var posted = await client.TestSnmpConnectionAsync(new SnmpUpsConfigItem { HostName = "127.0.0.9" });

        Assert.True(maintenance.Succeeded && maintenance.Data);
        Assert.Equal(new[] { "10.0.0.7", "10.0.0.8" }, hosts.Data);
        Assert.False(missing.Succeeded);
        Assert.Equal(404, missing.Error.ErrorCode);
        Assert.True(posted.Succeeded && posted.Data);
        Assert.Contains("127.0.0.9", File.ReadAllText(Path.Combine(server.DataFolder, "api/PowerAssist/TestSnmpConnection.json")));
    }

    [Fact]
    public async Task MonitoringClientSendsTheDateRangeTheSameInAnyCulture()
    {
        using var server = new StandIn(18212);
        using var client = new MonitoringServerClient("localhost", 18212, 5);
        var culture = CultureInfo.CurrentCulture;
        // German formats dates differently from the invariant culture, so an unchanged date shows
        // the query is built culture-independently; the finally block restores the culture even if
        // the call throws.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            await client.DataLogAsync("ups-a", new DateTime(2026, 12, 14, 8, 30, 0), null);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        var beginDate = HttpUtility.ParseQueryString(server.Queries.Single()!)["beginDate"];
        Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), DateTime.Parse(beginDate!, CultureInfo.InvariantCulture));
    }

    [Fact]
    public async Task MonitoringClientWithoutAServerReportsTheFailure()
    {
        using var client = new MonitoringServerClient("localhost", 18211, 2);

        // The failure is reported through Succeeded and Error on the response rather than by
        // throwing.
        var response = await client.UpsDeviceInformationAsync();

        Assert.False(response.Succeeded);
        Assert.NotNull(response.Error);
    }

    [Fact]
    public async Task WirelessClientReadsTheDongleAndChecksTheName()
    {
        using var server = new StandIn(18443, dongle: true);
        server.Serve("api/upsdata", """{ "ModelNumber": "PST5-1000", "Status": { "IsUpsOn": true, "OutputVoltages": { "Voltages": [ 230 ] } } }""");
        server.Serve("api/upsname", """{ "Name": "Rack 4" }""");
        // The log holds events from two hours and one minute ago; asking from one hour ago must
        // return only the newer one.
        server.Serve("api/PowerAssist/EventLog", $$"""[ { "TimeStamp": "{{DateTime.UtcNow.AddHours(-2):O}}" }, { "TimeStamp": "{{DateTime.UtcNow.AddMinutes(-1):O}}" } ]""");
        var client = WirelessServerClientPool.GetClient("localhost:18443");

        var ups = await client.UpsDeviceInformationAsync();
        var name = await client.GetUpsName();
        var culture = CultureInfo.CurrentCulture;
        // Finnish uses a period as its time separator, so the endDate check below catches a date
        // formatted with the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
        var events = await client.EventLogAsync(DateTime.UtcNow.AddHours(-1));
        CultureInfo.CurrentCulture = culture;

        Assert.Equal("PST5-1000", ups.Data.ModelNumber);
        Assert.Equal(230, ups.Data.Status.OutputVoltages.Voltages.Single());
        Assert.Equal("Rack 4", name.Data.Name);
        Assert.Single(events.Data);
        var endDate = HttpUtility.ParseQueryString(server.Queries.Last(q => q!.Contains("endDate"))!)["endDate"];
        // ParseExact throws unless endDate is in invariant form with seven zero fraction digits,
        // that is, whole seconds.
        DateTime.ParseExact(endDate!, "yyyy-MM-ddTHH:mm:ss.0000000", CultureInfo.InvariantCulture);
        // A blank name is refused with ArgumentException; a valid name is then stored and read
        // back by the next GetUpsName.
        await Assert.ThrowsAsync<ArgumentException>(() => client.SetUpsName(new SetUpsNameRequest { Name = " " }));
        Assert.True((await client.SetUpsName(new SetUpsNameRequest { Name = "Rack 5" })).Succeeded);
        Assert.Equal("Rack 5", (await client.GetUpsName()).Data.Name);
    }

    [Fact]
    public async Task WirelessClientPostsTheFirmwareBytesAfterSettingTheTime()
    {
        using var server = new StandIn(18444, dongle: true);
        var client = WirelessServerClientPool.GetClient("localhost:18444");
        var firmware = "FIRMWARE-IMAGE-0123456789"u8.ToArray();

        var response = await client.UpdateFirmwareVersion(firmware);

        Assert.True(response.Succeeded);
        Assert.Contains("FIRMWARE-IMAGE-0123456789", File.ReadAllText(Path.Combine(server.DataFolder, "api/update.json")));
        Assert.Contains("DateTime", File.ReadAllText(Path.Combine(server.DataFolder, "api/datetime.json")));
    }
}
