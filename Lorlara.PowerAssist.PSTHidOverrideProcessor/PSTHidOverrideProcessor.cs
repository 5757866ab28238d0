/*
 * Exported through MEF as a UPS HID processor, it fills in an unknown or false on-state by reading
 * a feature report from the device, scaling a 16-bit field, and treating readings above 90 as on.
 */
using System.Composition;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.Interfaces.Interfaces;
using HidSharp;

namespace Lorlara.PowerAssist.PSTHidOverrideProcessor;

[Export(typeof(IUpsHidProcessor))]
public class PSTHidOverrideProcessor : IUpsHidProcessor
{
    public void RefineUpsInformation(UpsDeviceInformation information, HidDevice device)
    {
        if (information.UpsNotCommunicating) {
            return;
        }

        // A status already true is kept; only null or false is refined.
        if(information.Status.IsUpsOn == true)
        {
            return;
        }
        
        _ = GetOutputVoltage(device);
  
        information.Status.IsUpsOn = GetOutputVoltage(device) > 90;
    }

    protected double GetOutputVoltage(HidDevice device)
    {
        var maxInputBufferSize = device.GetMaxFeatureReportLength();
        using var stream = device.Open();
        // Byte 0 holds the report number, so the signed 16-bit field starts at offset 1; a raw
        // 1200 scales to 120.0, which passes the check.
        return BitConverter.ToInt16(GetReport(27, stream, maxInputBufferSize, 3), 1) * 0.1;
    }

    public static byte[] GetReport(byte reportNumber, HidStream stream, int maxInputBufferSize, int retryCount)
    {
        Exception? lastExc = null;
        // A retryCount of zero or less skips the loop and throws with a null inner exception.
        while (retryCount > 0)
        {
            try
            {
                var internalBuf = new byte[maxInputBufferSize];
                // The first buffer byte selects which feature report the device returns.
                internalBuf[0] = reportNumber;
                stream.GetFeature(internalBuf);
                return internalBuf;
            }
            catch (Exception exc)
            {
                lastExc = exc;
                retryCount--;
            }
        }

        throw new Exception($"Unable to retrieve data from UPS after {lastExc}", lastExc);
    }

    public List<string> GetModelList()
    {
        return new List<string>
        {
            "Liebert PST5"
        };
    }
}
