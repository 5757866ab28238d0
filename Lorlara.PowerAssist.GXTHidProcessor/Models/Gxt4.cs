using System;
using System.Collections.Generic;
using Lorlara.PowerAssist.Contracts.Data;
using HidSharp;
using Lorlara.PowerAssist.CommonLib.Extensions;
using Lorlara.PowerAssist.HidProcessor.Processor;

namespace Lorlara.PowerAssist.GXTHidProcessor.Models;
/// <summary>
/// Reads GXT4 feature reports over one open stream; a report that fails is skipped and leaves its
/// fields untouched.
/// </summary>
public class Gxt4
{
    /// <summary>
    /// This function reads the GXT4 feature reports
    /// and sets the parameters in the properties
    /// </summary>
    /// <param name="device"></param>
    /// <param name="information"></param>
    public static void RefineUpsInformation(UpsDeviceInformation information, HidDevice device)
    {
        var maxInputBufferSize = device.GetMaxFeatureReportLength();

        // One stream serves every report read and is disposed after the last one.
        using (var stream = device.Open())
        {
            GetGxtInputVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtOutputVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtBatteryVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtRemainingCapacity(stream, maxInputBufferSize, information.Status);
            GetGxtChargingStatus(stream, maxInputBufferSize, information.Status);
            GetOutputSource(stream, maxInputBufferSize, information.Status);
        }
    }

    /// <summary>
    /// Gets Input voltage
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="maxInputBufferSize"></param>
    /// <param name="status"></param>
    public static void GetGxtInputVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x51, stream, maxInputBufferSize, "Input Voltage");
        if (!ok)
        {
            return;
        }
        // A fresh list replaces earlier readings, so the second phase is added only after the
        // first succeeds.
        status.InputVoltages.Voltages = new List<double?> { BitConverter.ToInt16(buffer, 1) };

        (buffer, ok) = UpsHidProcessor.GetReportData(0x52, stream, maxInputBufferSize, "Input Voltage");
        if (!ok)
        {
            return;
        }
        status.InputVoltages.Voltages.Add(BitConverter.ToInt16(buffer, 1));
    }

    /// <summary>
    /// Gets Output Voltage
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="maxInputBufferSize"></param>
    /// <param name="status"></param>
    public static void GetGxtOutputVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x54, stream, maxInputBufferSize, "Output Voltage");
        if (!ok)
        {
            return;
        }

        status.OutputVoltages.Voltages = new List<double?> { BitConverter.ToInt16(buffer, 1) };
        // Byte 4 of the first output report holds the load, so a failed second report still leaves
        // a load reading.
        status.PercentLoad = buffer[4];

        // get secondary voltage
        (buffer, ok) = UpsHidProcessor.GetReportData(0x55, stream, maxInputBufferSize, "Output Voltage");
        if (!ok)
        {
            return;
        }
        status.OutputVoltages.Voltages.Add(BitConverter.ToInt16(buffer, 1));

        // if we don't have a load reading yet, we can get it from here
        status.PercentLoad ??= buffer[4];
    }

    /// <summary>
    /// Gets Battery Voltage
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="maxInputBufferSize"></param>
    /// <param name="status"></param>
    public static void GetGxtBatteryVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x05, stream, maxInputBufferSize, "Battery Voltage");
        if (!ok)
        {
            return;
        }
        status.BatteryVoltage = BitConverter.ToInt16(buffer, 1);
    }

    /// <summary>
    /// Gets Remaining Capacity
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="maxInputBufferSize"></param>
    /// <param name="status"></param>
    public static void GetGxtRemainingCapacity(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x57, stream, maxInputBufferSize, "Remaining Capacity");
        if (!ok)
        {
            return;
        }
        // Capacity sits at byte 2 and runtime at bytes 3 and 4, read little-endian as seconds; a
        // raw value above 32767 comes out negative.
        status.RemainingCapacityInPercent = buffer[2];
        status.RunTimeToEmptyInSeconds = BitConverter.ToInt16(buffer, 3);
    }

    public static void GetOutputSource(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x58, stream, maxInputBufferSize, "Output Source");
        if (!ok)
        {
            return;
        }

        // character 1
        // bit 7 status of low battery warning. 1 = active, 0 = inactive
        // bit 6 status of runtime limit warning. 1 = active, 0 = inactive
        // bit 5 Overload Warning. Calculated after 1 minute of overload. 1 = active, 0 = inactive
        // bit 4 AC present. 0 = ac connected, 1 = ac not connected
        // bit 3 and 2, output status
        status.IsOverload = buffer[1].GetBitBool(5);
        // Bit 4 is inverted on this model: 0 means AC is connected.
        status.IsAcPresent = (buffer[1].GetBitByte(4) == 0);
        status.IsInternalFailure = buffer[2].GetBitBool(2);
        // Assumed on unless the output source bits below read 00.
        status.IsUpsOn = true;

        // Bits 3 and 2 of character 1 are the output source
        var outputSourceBits = BitExtensions.CombineBits(buffer[1].GetBitByte(3), buffer[1].GetBitByte(2));
        switch (outputSourceBits)
        {
            // Any pattern with bit 2 set means the load runs from battery.
            case 1: // 01
            case 3: // 11
                status.OutputSource = UpsStatus.OutputSourceTypes.Battery;
                break;
            case 0: // 00
                status.OutputSource = UpsStatus.OutputSourceTypes.Off;
                status.IsUpsOn = false;
                break;
            // Only 10 reaches here; with AC absent (bit 4 set) the source is reported as boost,
            // otherwise normal.
            default: // 10
                if (buffer[1].GetBitByte(4) == 1)
                {
                    status.OutputSource = UpsStatus.OutputSourceTypes.Smart_Boost;
                }
                else
                {
                    status.OutputSource = UpsStatus.OutputSourceTypes.Normal;
                }
                break;
        }
    }

    public static void GetGxtChargingStatus(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x0C, stream, maxInputBufferSize, "Charging Status");
        if (!ok)
        {
            return;
        }

        status.IsCharging = buffer[1].GetBitBool(0);
        status.IsDischarging = buffer[1].GetBitBool(1);
        // Neither charging nor discharging is taken as fully charged.
        status.FullyCharged = status.IsCharging == false && status.IsDischarging == false;
        status.BelowRemainingCapacityLimit = buffer[1].GetBitBool(3);
    }


}
