// Stand-in Wi-Fi dongle for SSDP: answers each M-SEARCH with its search target and a LOCATION on
// its own address. It joins the SSDP multicast group, so run it only inside the network namespace
// that netns-run.sh makes:
//   dotnet SsdpResponder.dll <own address> [search target]
using System.Net;
using System.Net.Sockets;
using System.Text;

var address = IPAddress.Parse(args[0]);
var target = args.ElementAtOrDefault(1) ?? "urn:velvevio-org:powerassistdongle:1.0";

using var socket = new UdpClient(AddressFamily.InterNetwork);
socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
socket.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
socket.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), address);
Console.WriteLine($"SSDP responder for {target} on {address}");

while (true)
{
    var request = await socket.ReceiveAsync();
    if (!Encoding.ASCII.GetString(request.Buffer).StartsWith("M-SEARCH", StringComparison.Ordinal))
    {
        continue;
    }
    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" +
                                        "CACHE-CONTROL: max-age=1800\r\n" +
                                        "EXT:\r\n" +
                                        $"LOCATION: http://{address}/description.xml\r\n" +
                                        $"ST: {target}\r\n" +
                                        $"USN: uuid:stand-in-dongle::{target}\r\n\r\n");
    await socket.SendAsync(reply, reply.Length, request.RemoteEndPoint);
}
