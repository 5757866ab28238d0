using Ups.Ssdp;

namespace PowerAssistExample;

/// <summary>
/// The app's part: find the dongles over SSDP. Run it only inside the namespace of
/// stubs/SsdpResponder/netns-run.sh.
/// </summary>
internal static class SsdpExample
{
    public static async Task Run(Action<string, object?> print)
    {
        SsdpDiscoveryHelper.MessageLogger = Console.WriteLine;
        print("SearchForDevices", await SsdpDiscoveryHelper.SearchForDevices());
    }
}
