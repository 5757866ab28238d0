// Stand-in HID UPS: a HidSharp device whose feature reports come from a table, for hosting the
// HID plug-ins without a UPS on USB.
using System.Text.Json;
using HidSharp;

namespace HidUps;

public sealed class TableHidDevice : HidDevice
{
    public TableHidDevice(string productName, int featureReportLength, IDictionary<byte, byte[]> reports)
    {
        _productName = productName;
        FeatureReportLength = featureReportLength;
        Reports = reports;
    }

    private readonly string _productName;

    public int FeatureReportLength { get; }

    /// <summary>
    /// Report id → the whole report, its id in byte 0.
    /// </summary>
    public IDictionary<byte, byte[]> Reports { get; }

    /// <summary>
    /// A reports file: { "ProductName": "...", "FeatureReportLength": 8, "Reports": { "0x51": "51 79 00" } },
    /// each report in hex, starting with its id.
    /// </summary>
    public static TableHidDevice FromFile(string path)
    {
        var file = JsonSerializer.Deserialize<ReportsFile>(File.ReadAllText(path))!;
        return new TableHidDevice(file.ProductName, file.FeatureReportLength, file.Reports.ToDictionary(
            r => Convert.ToByte(r.Key, 16),
            r => Convert.FromHexString(r.Value.Replace(" ", string.Empty))));
    }

    private sealed record ReportsFile(string ProductName, int FeatureReportLength, Dictionary<string, string> Reports);

    public override string GetProductName(GetStringFlags flags) => _productName;
    public override string GetManufacturer(GetStringFlags flags) => "Stand-in";
    public override string GetSerialNumber(GetStringFlags flags) => "0000";
    public override string GetFriendlyName() => _productName;
    public override string GetFileSystemName() => DevicePath;
    public override int GetMaxFeatureReportLength() => FeatureReportLength;
    public override int GetMaxInputReportLength() => 0;
    public override int GetMaxOutputReportLength() => 0;
    public override string DevicePath => $"stand-in://{_productName}";
    public override int ProductID => 1;
    public override int VendorID => 0x10AF;
    public override int ReleaseNumberBcd => 0x0100;

    protected override DeviceStream OpenDeviceDirectly(OpenConfiguration openConfig) => new TableHidStream(this);

    private sealed class TableHidStream(TableHidDevice device) : HidStream(device)
    {
        /// <summary>
        /// Copies the report named in buffer[offset]; an unknown report fails as a device does.
        /// </summary>
        public override void GetFeature(byte[] buffer, int offset, int count)
        {
            if (!device.Reports.TryGetValue(buffer[offset], out var report))
            {
                throw new IOException($"Report 0x{buffer[offset]:X2} is not supported");
            }
            Array.Copy(report, 0, buffer, offset, Math.Min(count, report.Length));
        }

        public override int ReadTimeout { get; set; }
        public override int WriteTimeout { get; set; }

        public override void SetFeature(byte[] buffer, int offset, int count) => throw new IOException("Read-only device");
        public override int Read(byte[] buffer, int offset, int count) => throw new IOException("No input reports");
        public override void Write(byte[] buffer, int offset, int count) => throw new IOException("No output reports");
    }
}
