using HidSharp;
using Serilog;

namespace Lorlara.PowerAssist.HidProcessor.Processor;

public static class UpsHidProcessor
{
    /// <summary>
    /// Reads one feature report: byte 0 of the buffer carries the report id. A failure is logged
    /// and returned as false.
    /// </summary>
    public static (byte[] buffer, bool ok) GetReportData(byte reportId, HidStream stream, int maxLength, string name)
    {
        var buffer = new byte[maxLength];
        buffer[0] = reportId;
        try
        {
            stream.GetFeature(buffer);
            return (buffer, true);
        }
        catch (Exception e)
        {
            Log.ForContext(typeof(UpsHidProcessor)).Warning(e, "Unable to read HID report {ReportId} ({Name})", reportId, name);
            return (buffer, false);
        }
    }
}
