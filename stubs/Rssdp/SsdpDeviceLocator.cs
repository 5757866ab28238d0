// Stand-in for the Rssdp package (not served here): an SSDP search from one local address. It
// sends M-SEARCH to the SSDP multicast group and collects the LOCATION of each matching reply.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rssdp;

/// <summary>
/// Has only the description location; the library's DiscoveredSsdpDevice also carries the USN, the
/// notification type and the response headers.
/// </summary>
public sealed class DiscoveredSsdpDevice
{
    public Uri? DescriptionLocation { get; set; }
}

public sealed class SsdpDeviceLocator : IDisposable
{
    private static readonly IPEndPoint MulticastEndPoint = new(IPAddress.Parse("239.255.255.250"), 1900);
    private readonly UdpClient _client;

    public SsdpDeviceLocator(string localIpAddress)
    {
        _client = new UdpClient(new IPEndPoint(IPAddress.Parse(localIpAddress), 0));
        _client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Parse(localIpAddress).GetAddressBytes());
    }

    public async Task<IEnumerable<DiscoveredSsdpDevice>> SearchAsync(string searchTarget, TimeSpan searchWaitTime)
    {
        var request = "M-SEARCH * HTTP/1.1\r\n" +
                      $"HOST: {MulticastEndPoint}\r\n" +
                      "MAN: \"ssdp:discover\"\r\n" +
                      $"MX: {Math.Max(1, (int)searchWaitTime.TotalSeconds)}\r\n" +
                      $"ST: {searchTarget}\r\n\r\n";
        var bytes = Encoding.ASCII.GetBytes(request);
        await _client.SendAsync(bytes, bytes.Length, MulticastEndPoint);

        var devices = new List<DiscoveredSsdpDevice>();
        using var cancellation = new CancellationTokenSource(searchWaitTime);
        while (true)
        {
            UdpReceiveResult result;
            try
            {
                result = await _client.ReceiveAsync(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            var headers = ParseHeaders(Encoding.ASCII.GetString(result.Buffer));
            // A reply counts only when its ST equals the target exactly, so a search for ssdp:all
            // finds nothing here, while the library returns every device for it.
            if (headers == null || !headers.TryGetValue("ST", out var target) || target != searchTarget)
            {
                continue;
            }
            headers.TryGetValue("LOCATION", out var location);
            devices.Add(new DiscoveredSsdpDevice
            {
                DescriptionLocation = Uri.TryCreate(location, UriKind.Absolute, out var uri) ? uri : null
            });
        }
        return devices;
    }

    /// <summary>
    /// Header names upper-cased; null unless the message is an HTTP 200 reply.
    /// </summary>
    private static Dictionary<string, string>? ParseHeaders(string message)
    {
        var lines = message.Split("\r\n");
        if (!lines[0].StartsWith("HTTP/1.1 200", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var headers = new Dictionary<string, string>();
        foreach (var line in lines.Skip(1))
        {
            var colon = line.IndexOf(':');
            if (colon > 0)
            {
                headers[line[..colon].Trim().ToUpperInvariant()] = line[(colon + 1)..].Trim();
            }
        }
        return headers;
    }

    public void Dispose() => _client.Dispose();
}
