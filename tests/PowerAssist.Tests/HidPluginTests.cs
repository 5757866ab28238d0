using System.Composition.Hosting;
using HidUps;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.GXTHidProcessor;
using Lorlara.PowerAssist.GXTHidProcessor.Models;
using Lorlara.PowerAssist.Interfaces.Interfaces;
using Lorlara.PowerAssist.PSTHidOverrideProcessor;

namespace PowerAssist.Tests;

/// <summary>
/// The plug-ins as the service composes them, refining stand-in HID devices.
/// </summary>
public class HidPluginTests
{
    /// <summary>
    /// Composition runs once for the class; Gxt and Pst below call Single, so the composed set must
    /// hold exactly one processor of each type.
    /// </summary>
    private static readonly List<IUpsHidProcessor> Processors = new ContainerConfiguration()
        .WithAssemblies(new[] { typeof(GXTHidProcessor).Assembly, typeof(PSTHidOverrideProcessor).Assembly })
        .CreateContainer()
        .GetExports<IUpsHidProcessor>()
        .ToList();

    private static IUpsHidProcessor Gxt => Processors.OfType<GXTHidProcessor>().Single();
    private static IUpsHidProcessor Pst => Processors.OfType<PSTHidOverrideProcessor>().Single();

    /// <summary>
    /// Each hex string becomes a byte array keyed by its first byte; two strings with the same
    /// first byte make ToDictionary throw.
    /// </summary>
    private static TableHidDevice Device(string productName, params string[] reports)
        => new(productName, 8, reports.Select(Convert.FromHexString).ToDictionary(r => r[0]));

    private static readonly string[] Gxt4Reports =
    {
        "517800", "527900", "5477000017", "5576000018", "051B00", "57005FDC05", "0C01", "580800"
    };

    [Fact]
    public void Gxt4ReportsAreDecoded()
    {
        var information = new UpsDeviceInformation();

        // Both "Liebert GXT4" here and "GXT4-1500" in the next test are accepted, while
        // GetModelList returns only "Liebert GXT4".
        Gxt.RefineUpsInformation(information, Device("Liebert GXT4", Gxt4Reports));

        var status = information.Status;
        Assert.Equal(new double?[] { 120, 121 }, status.InputVoltages.Voltages);
        Assert.Equal(new double?[] { 119, 118 }, status.OutputVoltages.Voltages);
        Assert.Equal((23, 27.0, 95, 1500), (status.PercentLoad, status.BatteryVoltage, status.RemainingCapacityInPercent, status.RunTimeToEmptyInSeconds));
        Assert.Equal((true, false, false), (status.IsCharging, status.IsDischarging, status.FullyCharged));
        Assert.Equal((UpsStatus.OutputSourceTypes.Normal, true, true), (status.OutputSource, status.IsUpsOn, status.IsAcPresent));
        Assert.Equal(new[] { "Liebert GXT4" }, Gxt.GetModelList());
    }

    [Theory]
    [InlineData("580000", UpsStatus.OutputSourceTypes.Off, false, true)]
    [InlineData("581400", UpsStatus.OutputSourceTypes.Battery, true, false)]
    [InlineData("581C00", UpsStatus.OutputSourceTypes.Battery, true, false)]
    [InlineData("581800", UpsStatus.OutputSourceTypes.Smart_Boost, true, false)]
    [InlineData("582004", UpsStatus.OutputSourceTypes.Off, false, true)]
    public void Gxt4OutputSourcePatterns(string report, UpsStatus.OutputSourceTypes source, bool on, bool acPresent)
    {
        var information = new UpsDeviceInformation();

        Gxt.RefineUpsInformation(information, Device("GXT4-1500", report));

        Assert.Equal((source, on, acPresent), (information.Status.OutputSource, information.Status.IsUpsOn, information.Status.IsAcPresent));
        // Only the 582004 pattern sets both IsOverload and IsInternalFailure; for the other
        // patterns the check expects that pair not to be both true.
        Assert.Equal(report == "582004", information.Status.IsOverload == true && information.Status.IsInternalFailure == true);
    }

    [Fact]
    public void AFailingGxt4ReportLeavesItsFieldsUntouched()
    {
        var information = new UpsDeviceInformation();
        information.Status.BatteryVoltage = 12;
        information.Status.OutputVoltages.Voltages = new List<double?> { 1 };

        // No battery report and no second output phase.
        Gxt.RefineUpsInformation(information, Device("Liebert GXT4", "517800", "5477000017", "580800"));

        // The preset battery voltage of 12 survives. The output voltages are replaced by a
        // one-phase list, so a missing phase shortens the list instead of keeping the old value.
        Assert.Equal(12, information.Status.BatteryVoltage);
        Assert.Equal(new double?[] { 119 }, information.Status.OutputVoltages.Voltages);
        // Reports that are present are still decoded, and a field whose report is absent stays
        // null.
        Assert.Equal(23, information.Status.PercentLoad);
        Assert.Null(information.Status.RemainingCapacityInPercent);
    }

    [Fact]
    public void AProductThatIsNotGxt4IsRefused()
    {
        // Under a GXT5 product name even valid GXT4 reports are refused with ArgumentException
        // instead of being decoded.
        Assert.Throws<ArgumentException>(() => Gxt.RefineUpsInformation(new UpsDeviceInformation(), Device("Liebert GXT5", Gxt4Reports)));
    }

    [Fact]
    public void Gxt5ReadsItsOwnReports()
    {
        var information = new UpsDeviceInformation();
        var device = Device("Liebert GXT5",
            "08A3D9", // 1010 0011: needs replacement, fully charged, charging, AC; 1101 1001: bypass, on, voltage out of range, overload
            "09F000", "01E500", "0BE600", "104100", "075A0C00");

        // Gxt5 is called directly rather than taken from the composed processors.
        Gxt5.RefineUpsInformation(information, device);

        var status = information.Status;
        Assert.Equal((true, true, false, false), (status.IsAcPresent, status.IsCharging, status.IsDischarging, status.BelowRemainingCapacityLimit));
        Assert.Equal((true, false, true), (status.FullyCharged, status.FullyDischarged, status.NeedsReplacement));
        Assert.Equal((true, true, true), (status.IsOverload, status.VoltageIsOutOfRange, status.IsUpsOn));
        Assert.Equal(UpsStatus.OutputSourceTypes.Bypass, status.OutputSource);
        Assert.Equal((240.0, 65, 90, 720), (status.BatteryVoltage, status.PercentLoad, status.RemainingCapacityInPercent, status.RunTimeToEmptyInSeconds));
        Assert.Equal(new double?[] { 229 }, status.InputVoltages.Voltages);
        Assert.Equal(new double?[] { 230 }, status.OutputVoltages.Voltages);
    }

    [Theory]
    [InlineData("08010000", UpsStatus.OutputSourceTypes.Normal)]
    [InlineData("08012000", UpsStatus.OutputSourceTypes.Smart_Boost)]
    [InlineData("08014000", UpsStatus.OutputSourceTypes.Battery)]
    public void Gxt5OutputSourcePatterns(string report, UpsStatus.OutputSourceTypes source)
    {
        var information = new UpsDeviceInformation();

        Gxt5.RefineUpsInformation(information, Device("Liebert GXT5", report));

        Assert.Equal(source, information.Status.OutputSource);
    }

    [Theory]
    [InlineData("1BFC08", null, true)]   // 230.0 V
    [InlineData("1BF401", false, false)] // 50.0 V
    public void PstSetsUpsOnFromTheOutputVoltage(string report, bool? before, bool after)
    {
        var information = new UpsDeviceInformation();
        information.Status.IsUpsOn = before;

        // The first case starts from null and the second from false, so the processor both fills a
        // missing value and overwrites false.
        Pst.RefineUpsInformation(information, Device("Liebert PST5", report));

        Assert.Equal(after, information.Status.IsUpsOn);
    }

    [Fact]
    public void PstLeavesNonCommunicatingOrOnUnitsAlone()
    {
        var silent = new UpsDeviceInformation { UpsNotCommunicating = true };
        var on = new UpsDeviceInformation();
        on.Status.IsUpsOn = true;
        var lowVoltage = Device("Liebert PST5", "1BF401");

        // Both calls use the low-voltage report that would otherwise give false. The
        // non-communicating unit stays null and the unit already on stays true.
        Pst.RefineUpsInformation(silent, lowVoltage);
        Pst.RefineUpsInformation(on, lowVoltage);

        Assert.Null(silent.Status.IsUpsOn);
        Assert.True(on.Status.IsUpsOn);
    }

    [Fact]
    public void PstWithoutItsVoltageReportThrowsAfterItsRetries()
    {
        var information = new UpsDeviceInformation();

        // With an empty report table the call ends in a plain Exception whose inner exception is
        // an IOException, and IsUpsOn stays null.
        var error = Assert.Throws<Exception>(() => Pst.RefineUpsInformation(information, Device("Liebert PST5")));
        Assert.IsType<IOException>(error.InnerException);
        Assert.Null(information.Status.IsUpsOn);
    }
}
