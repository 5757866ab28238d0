using System;
using System.Collections;
using System.Collections.Generic;
using HidSharp;
using Lorlara.PowerAssist.CommonLib.Extensions;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.HidProcessor.Processor;

namespace Lorlara.PowerAssist.GXTHidProcessor.Models;
/// <summary>
/// GXT5 reads use different report IDs and byte layouts from GXT4 and are not selected by the
/// processor class.
/// </summary>
public static class Gxt5
{
    public static void RefineUpsInformation(UpsDeviceInformation information, HidDevice device)
    {
        var maxInputBufferSize = device.GetMaxFeatureReportLength();

        using (var stream = device.Open())
        {
            GetStatusReport8(stream, maxInputBufferSize, information.Status);
            GetGxtBatteryVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtInputVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtOutputVoltage(stream, maxInputBufferSize, information.Status);
            GetGxtPercentLoad(stream, maxInputBufferSize, information.Status);
            GetGxtRemainingCapacity(stream, maxInputBufferSize, information.Status);
        }
    }

    public static void GetStatusReport8(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x08, stream, maxInputBufferSize, "Status Values - GXT5");
        if (!ok)
        {
            return;
        }

        // character 1
        // bit 7 needs replacement
        // bit 6 is FullyDischarged
        // bit 5 is FullyCharged
        // bit 4 is reserved
        // bit 3 is below remaining capacity limit.
        // bit 2 is discharging.
        // bit 1 is charging.
        // bit 0 is is the ac_present / discharging concept.
        status.IsAcPresent = buffer[1].GetBitBool(0);
        status.IsCharging = buffer[1].GetBitBool(1);
        status.IsDischarging = buffer[1].GetBitBool(2);
        status.BelowRemainingCapacityLimit = buffer[1].GetBitBool(3);
        status.FullyCharged = buffer[1].GetBitBool(5);
        status.FullyDischarged = buffer[1].GetBitBool(6);
        status.NeedsReplacement = buffer[1].GetBitBool(7);

        // character 2
        // bit 0 is overload, bit 3 is voltage out of range
        status.IsOverload = buffer[2].GetBitBool(0);
        status.VoltageIsOutOfRange = buffer[2].GetBitBool(3);

        // bit 4 UPS mode (ups off or on)
        // bit 5, 6, and 7 are output status types
        status.IsUpsOn = buffer[2].GetBitBool(4);

        // Bit 5 becomes the lowest bit of the value, so bits 7..5 = 110 give 6.
        var bufferBits = BitExtensions.BitArrayToU64(new BitArray(3)
        {
            [0] = buffer[2].GetBitBool(5),
            [1] = buffer[2].GetBitBool(6),
            [2] = buffer[2].GetBitBool(7)
        });
        switch (bufferBits)
        {
            case 1: // 001
                status.OutputSource = UpsStatus.OutputSourceTypes.Smart_Boost;
                break;
            case 2: // 010
                status.OutputSource = UpsStatus.OutputSourceTypes.Battery;
                break;
            case 6: // 110
                status.OutputSource = UpsStatus.OutputSourceTypes.Bypass;
                break;
            // Patterns not listed, including 000, are reported as normal.
            default:
                status.OutputSource = UpsStatus.OutputSourceTypes.Normal;
                break;
        }
    }

    /// <summary>
    /// Not called from RefineUpsInformation; the source comes from report 0x08 instead.
    /// </summary>
    public static void GetGxtOutputSource(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x51, stream, maxInputBufferSize, "Output Source");
        if (!ok)
        {
            return;
        }

        // 1 - Normal - power from utility.Line interactive ups.changes frequency and voltage from normal mode.
        // 2 - Battery - power from battery.
        // 3 - Bypass - power from utility.no conditioning voltage and frequency the same as incoming voltage and frequency.
        // 4 - Test - Test is entered after the quick self-test or runtime calibration starts, and the inverter is still selected as the source.
        // 5 - Efficiency - the bypass switch is selected.
        // 6 - Effective - An overload, short, The battery voltage is too low, or the inverter is turned off, and The electrical outlet cannot supply the power to the load.
        // 7 - Standby - The UPS is turned off and the shunt trip unit is installed.
        // 8 - Download - Start the software from the address (mobile phone or TV PC) and update it immediately.
        status.OutputSource = (UpsStatus.OutputSourceTypes)BitConverter.ToInt16(buffer, 1);
    }

    public static void GetGxtBatteryVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x09, stream, maxInputBufferSize, "Battery Voltage");
        if (!ok)
        {
            return;
        }
        status.BatteryVoltage = BitConverter.ToInt16(buffer, 1);
    }

    public static void GetGxtInputVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x01, stream, maxInputBufferSize, "Input Voltage");
        if (!ok)
        {
            return;
        }
        // Only one input phase is read on this model.
        status.InputVoltages.Voltages = new List<double?> { BitConverter.ToInt16(buffer, 1) };
    }

    public static void GetGxtOutputVoltage(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x0B, stream, maxInputBufferSize, "Output Voltage");
        if (!ok)
        {
            return;
        }

        status.OutputVoltages.Voltages = new List<double?> { BitConverter.ToInt16(buffer, 1) };
    }

    public static void GetGxtRemainingCapacity(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x07, stream, maxInputBufferSize, "Remaining Capacity");
        if (!ok)
        {
            return;
        }
        status.RemainingCapacityInPercent = buffer[1];
        // Runtime arrives in minutes; 12 becomes 720 seconds.
        status.RunTimeToEmptyInSeconds = BitConverter.ToInt16(buffer, 2) * 60;
    }

    public static void GetGxtPercentLoad(HidStream stream, int maxInputBufferSize, UpsStatus status)
    {
        var (buffer, ok) = UpsHidProcessor.GetReportData(0x10, stream, maxInputBufferSize, "Percent Load");
        if (!ok)
        {
            return;
        }
        // Load is a 16-bit little-endian value here, where GXT4 uses a single byte.
        status.PercentLoad = BitConverter.ToInt16(buffer, 1);
    }
}
