/*
 * Checks UpsSnmpProcessor against the one SnmpAgent that xUnit shares across this class. V1 and V3
 * build configs aimed at the agent with credentials passed through UpsRsa.Encrypt. Poll wraps them
 * in a server connection with a 500 ms timeout and a manufacturer filter. A test that changes
 * agent values writes them back, since every test sees the same agent.
 */
using Lorlara.PowerAssist.CommonLib.Security;
using Lorlara.PowerAssist.Configuration.Data;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Contracts.Data.Requests;
using Lorlara.PowerAssist.SnmpProcessor;

namespace PowerAssist.Tests;

public class SnmpProcessorTests : IClassFixture<SnmpAgent>
{
    private readonly UpsSnmpProcessor _processor = new();

    /// <summary>
    /// The defaults aim at the agent, and overriding host or port gives an entry that gets no
    /// answer.
    /// </summary>
    private static SnmpUpsConfigItem V1(string community, string host = "127.0.0.1", int port = SnmpAgent.Port) => new()
    {
        HostName = host,
        Port = port,
        SnmpVersion = SnmpUpsConfigItem.SnmpVersionTypes.V1,
        V1V2Connection = { PublicCommunityString = UpsRsa.Encrypt(community) }
    };

    /// <summary>
    /// User and authentication secret are fixed, so only the privacy secret decides whether a v3
    /// poll succeeds.
    /// </summary>
    private static SnmpUpsConfigItem V3(string privacySecret) => new()
    {
        HostName = "127.0.0.1",
        Port = SnmpAgent.Port,
        SnmpVersion = SnmpUpsConfigItem.SnmpVersionTypes.V3,
        V3Connection =
        {
            UserName = UpsRsa.Encrypt("upsadmin"),
            AuthenticationType = SnmpV3ConnectionConfigItem.Snmpv3AuthenticationTypes.Sha1,
            AuthenticationSecret = UpsRsa.Encrypt("upsauth123"),
            PrivacyType = SnmpV3ConnectionConfigItem.Snmpv3PrivacyTypes.Aes,
            PrivacySecret = UpsRsa.Encrypt(privacySecret)
        }
    };

    /// <summary>
    /// The tests expect a semicolon list in another case, such as "acme;altaria", to still admit a
    /// UPS reporting "Altaria".
    /// </summary>
    private List<UpsDeviceInformation> Poll(string manufacturers, params SnmpUpsConfigItem[] upses)
    {
        var connection = new ServerConnectionConfigItem();
        connection.SnmpConnection.SnmpTimeoutMilliseconds = 500;
        connection.SnmpConnection.SupportedUpsManufacturerString = manufacturers;
        connection.SnmpConnection.SnmpUpses.AddRange(upses);
        return _processor.GetUpsInformation(connection);
    }

    /// <summary>
    /// These are the values the stub agent serves, with one input and one output voltage entry.
    /// </summary>
    private static void AssertAgentData(UpsDeviceInformation ups)
    {
        Assert.False(ups.UpsNotCommunicating);
        Assert.Equal(("Altaria", "GXT5-3000RT230", "2233X44556"), (ups.Manufacturer, ups.ModelNumber, ups.SerialNumber));
        var status = ups.Status;
        Assert.Equal((87, 35, 720, 54.5), (status.RemainingCapacityInPercent, status.PercentLoad, status.RunTimeToEmptyInSeconds, status.BatteryVoltage));
        Assert.Equal(UpsStatus.OutputSourceTypes.Normal, status.OutputSource);
        Assert.Equal(new double?[] { 231 }, status.InputVoltages.Voltages);
        Assert.Equal(new double?[] { 229 }, status.OutputVoltages.Voltages);
        Assert.Equal((true, true, false, false), (status.IsOverload, status.IsUpsOn, status.VoltageIsOutOfRange, status.IsShutDownImminent));
        Assert.Equal((false, true, true, false), (status.FullyCharged, status.IsAcPresent, status.IsCharging, status.IsDischarging));
    }

    [Fact]
    public void V1PollReadsTheUps()
    {
        AssertAgentData(Poll("acme;altaria", V1("public")).Single());
    }

    [Fact]
    public void V3PollWithShaAndAesReadsTheUps()
    {
        AssertAgentData(Poll("Altaria", V3("upspriv123")).Single());
    }

    [Fact]
    public void SilentHostsAreListedAsNotCommunicatingAndUnsupportedManufacturersLeftOut()
    {
        // A port with no agent, a v3 entry with the wrong privacy secret, and a working v1 entry,
        // in that order.
        var upses = Poll("Altaria", V1("public", port: 11199), V3("wrong-privacy"), V1("public"));

        // Indexes are expected to start at 1 and follow the input order, with failing entries
        // kept.
        Assert.Equal(new[] { 1, 2, 3 }, upses.Select(u => u.UpsDiscoveredOrderIdx));
        // Entries that never answered stay in despite the filter, marked not communicating with
        // model "Unknown".
        Assert.All(upses.Take(2), u => Assert.Equal((true, "Unknown"), (u.UpsNotCommunicating, u.ModelNumber)));
        // A UPS that answers but reports another manufacturer is left out entirely.
        Assert.Empty(Poll("Acme", V1("public")));
    }

    [Fact]
    public void OnBatteryTheUpsIsDischargingWithoutAc()
    {
        // Sets the agent's output source so the processor reports OnBattery; the finally block
        // writes 3 back so later tests expecting Normal are not affected.
        SnmpAgent.Set("1.3.6.1.2.1.33.1.4.1.0", "i", "5");
        try
        {
            var status = Poll("Altaria", V1("public")).Single().Status;

            Assert.Equal(UpsStatus.OutputSourceTypes.OnBattery, status.OutputSource);
            Assert.Equal((true, false, false), (status.IsDischarging, status.IsAcPresent, status.IsCharging));
        }
        finally
        {
            SnmpAgent.Set("1.3.6.1.2.1.33.1.4.1.0", "i", "3");
        }
    }

    [Fact]
    public void DiscoveryFindsOnlyTheAgentOfASupportedManufacturer()
    {
        // The range covers three loopback addresses, and the community is given unencrypted here,
        // unlike the poll configs.
        var request = new SnmpDiscoveryRequest
        {
            BeginIpAddress = "127.0.0.1",
            EndIpAddress = "127.0.0.3",
            SnmpConfiguration = new SnmpUpsConfigItem { Port = SnmpAgent.Port, V1V2Connection = { PublicCommunityString = "public" } }
        };

        var found = _processor.DiscoverSnmpUpsDevices(request, 500, "Altaria").Single();

        Assert.Equal(("127.0.0.1", "GXT5-3000RT230", "2233X44556"), (found.IpAddress, found.Model, found.SerialNumber));
        Assert.Empty(_processor.DiscoverSnmpUpsDevices(request, 500, "Acme"));
    }

    [Fact]
    public void TestConnectionIsTrueOnlyWhenTheModelNumberAnswers()
    {
        Assert.True(_processor.TestSnmpConnection(V1("public"), 500));
        Assert.True(_processor.TestSnmpConnection(V3("upspriv123"), 500));
        Assert.False(_processor.TestSnmpConnection(V1("wrong"), 500));
        Assert.False(_processor.TestSnmpConnection(V1("public", host: "localhost"), 500));
    }
}
