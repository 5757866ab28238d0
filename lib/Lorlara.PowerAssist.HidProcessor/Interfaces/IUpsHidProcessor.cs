using HidSharp;
using Lorlara.PowerAssist.Contracts.Data;

namespace Lorlara.PowerAssist.Interfaces.Interfaces;

/// <summary>
/// A HID plug-in the PowerAssist service composes: it refines the data of the UPS models it lists
/// from the unit's HID device.
/// </summary>
public interface IUpsHidProcessor
{
    void RefineUpsInformation(UpsDeviceInformation information, HidDevice device);

    List<string> GetModelList();
}
