using Lorlara.PowerAssist.Contracts.Data.Attributes;

namespace Lorlara.PowerAssist.Contracts.Data;

/// <summary>
/// One UPS as the monitoring service reports it. The [Oid] markings are the UPS-MIB (RFC 1628)
/// identifiers the SNMP processor queries; the properties are read in declaration order.
/// </summary>
public class UpsDeviceInformation
{
    public string? UpsUniqueIdentifier { get; set; }
    public int UpsDiscoveredOrderIdx { get; set; }
    public bool UpsNotCommunicating { get; set; }
    public int ConnectionTypeId { get; set; }

    [Oid("1.3.6.1.2.1.33.1.1.1.0")]
    public string? Manufacturer { get; set; }

    [Oid("1.3.6.1.2.1.33.1.1.2.0")]
    public string? ModelNumber { get; set; }

    [Oid("1.3.6.1.4.1.476.1.42.3.9.20.1.20.1.2.1.4244")]
    public string? SerialNumber { get; set; }

    public UpsStatus Status { get; set; } = new();
}
