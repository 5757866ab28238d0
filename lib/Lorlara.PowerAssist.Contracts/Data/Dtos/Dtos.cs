// Request and response types of the PowerAssist REST services. Only the members a caller reads are
// declared; the rest travel as they come.

namespace Lorlara.PowerAssist.Contracts.Data.Enums
{
    public enum FileAccessValidationTypes { Valid, NotFound, NotAccessible }
}

namespace Lorlara.PowerAssist.Contracts.Data.Logs
{
    public class DataLogItem { }

    public class EventLogItem
    {
        public DateTime TimeStamp { get; set; }
    }
}

namespace Lorlara.PowerAssist.Contracts.Data.QrCode
{
    public class QrCodeData { }
}

namespace Lorlara.PowerAssist.Contracts.Data.Requests
{
    using Lorlara.PowerAssist.Configuration.Data;

    /// <summary>
    /// These request, response and log types declare no members, so code that reads them sees no
    /// fields.
    /// </summary>
    public class UpdateMobileShutdownConfigRequest { }
    public class TestWirelessConnectionRequest { }
    public class UpdateUpsNameRequest { }

    /// <summary>
    /// Discovery uses plain secrets, as the processor's V3 GET states. So the user name and secrets
    /// here are not UpsRsa-encrypted, unlike in the stored SnmpUpsConfigItem. The example sets
    /// HostName to the range's first address.
    /// </summary>
    public class SnmpDiscoveryRequest
    {
        public string BeginIpAddress { get; set; } = string.Empty;
        public string EndIpAddress { get; set; } = string.Empty;
        public SnmpUpsConfigItem SnmpConfiguration { get; set; } = new();
    }
}

namespace Lorlara.PowerAssist.Contracts.Data.Responses
{
    public class ShutdownConfigResponse { }
    public class FirmwareVersionResponse { }
}

namespace Lorlara.PowerAssist.Contracts.Data.Ups
{
    public class UpsReadingType { }

    /// <summary>
    /// All three are nullable, so a UPS that answered without giving a model or serial number can
    /// still be listed.
    /// </summary>
    public class UpsSnmpDiscoveredItem
    {
        public string? IpAddress { get; set; }
        public string? Model { get; set; }
        public string? SerialNumber { get; set; }
    }
}

namespace Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Request
{
    public class NetworkConfigRequest { }
    public class WifiModeRequest { }

    public class SetUpsNameRequest
    {
        public string? Name { get; set; }
    }
}

namespace Lorlara.PowerAssist.Contracts.Data.Wifi.v1.Response
{
    public class ScanWifiResponse { }
}

namespace Lorlara.PowerAssist.UpsLogging.Reading
{
    public class UpsItem { }
}
