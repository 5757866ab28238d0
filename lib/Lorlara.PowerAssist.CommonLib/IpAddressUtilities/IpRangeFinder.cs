using System.Buffers.Binary;
using System.Net;

namespace Lorlara.PowerAssist.CommonLib.IpAddressUtilities;

public static class IpRangeFinder
{
    /// <summary>
    /// Every IPv4 address from begin to end, both included, in order; empty when end comes before
    /// begin.
    /// </summary>
    public static IEnumerable<string> GetIpRange(IPAddress begin, IPAddress end)
    {
        var first = BinaryPrimitives.ReadUInt32BigEndian(begin.GetAddressBytes());
        var last = BinaryPrimitives.ReadUInt32BigEndian(end.GetAddressBytes());
        for (var address = (ulong)first; address <= last; address++)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(bytes, (uint)address);
            yield return new IPAddress(bytes).ToString();
        }
    }
}
