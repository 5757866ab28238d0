/*
 * Composes the HID plug-ins from the assemblies of GXTHidProcessor and PSTHidOverrideProcessor,
 * loads a device from a report file, and seeds a UpsDeviceInformation with its product name and
 * path. Every exported processor prints its model list, and it refines the information only when
 * the device matches one of those models.
 */
using System.Composition.Hosting;
using HidUps;
using Lorlara.PowerAssist.Contracts.Data;
using Lorlara.PowerAssist.GXTHidProcessor;
using Lorlara.PowerAssist.Interfaces.Interfaces;
using Lorlara.PowerAssist.PSTHidOverrideProcessor;

namespace PowerAssistExample;

/// <summary>
/// The service's part: compose the HID plug-ins and let the ones that list the device's model
/// refine its data.
/// </summary>
internal static class HidExample
{
    public static void Run(string reportsFile, Action<string, object?> print)
    {
        using var container = new ContainerConfiguration()
            .WithAssemblies(new[] { typeof(GXTHidProcessor).Assembly, typeof(PSTHidOverrideProcessor).Assembly })
            .CreateContainer();
        var device = TableHidDevice.FromFile(reportsFile);
        var information = new UpsDeviceInformation { ModelNumber = device.GetProductName(), UpsUniqueIdentifier = device.DevicePath };

        foreach (var processor in container.GetExports<IUpsHidProcessor>())
        {
            var models = processor.GetModelList();
            print($"{processor.GetType().Name} models", models);
            // Only the last word of each model is matched, as a case-sensitive substring of the
            // product name. For example, "Altaria GXT5" matches "GXT5-3000". Every matching
            // processor runs in export order, so a later one can overwrite fields set by an
            // earlier one.
            if (models.Any(model => device.GetProductName().Contains(model.Split(' ').Last())))
            {
                processor.RefineUpsInformation(information, device);
            }
        }
        print("UpsDeviceInformation", information);
    }
}
