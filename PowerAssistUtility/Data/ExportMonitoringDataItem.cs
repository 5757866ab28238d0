/*
 * Pairs one round of UPS device readings with a local-time stamp taken when the item is built.
 */
using Lorlara.PowerAssist.Contracts.Data;

namespace PowerAssistUtility.Data
{
    internal sealed class ExportMonitoringDataItem
    {
        public ExportMonitoringDataItem(List<UpsDeviceInformation> deviceMonitoringData)
        {
            DeviceMonitoringData = deviceMonitoringData;
            // Month/day/year with 24-hour time. In a custom format string, "/" is replaced by the
            // current culture's date separator.
            MonitoringDataCollectionTimestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
        }

        public string MonitoringDataCollectionTimestamp { get; init; }
        public List<UpsDeviceInformation> DeviceMonitoringData { get; init; }
    }

}
