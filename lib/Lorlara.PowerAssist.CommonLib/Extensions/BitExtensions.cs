using System.Collections;

namespace Lorlara.PowerAssist.CommonLib.Extensions;

/// <summary>
/// Bit helpers for reading HID report bytes; bit 0 is the least significant.
/// </summary>
public static class BitExtensions
{
    public static bool GetBitBool(this byte value, int bit) => (value & (1 << bit)) != 0;

    public static byte GetBitByte(this byte value, int bit) => (byte)((value >> bit) & 1);

    /// <summary>
    /// The first bit becomes the high bit: (1, 0) gives 2.
    /// </summary>
    public static int CombineBits(byte highBit, byte lowBit) => (highBit << 1) | lowBit;

    /// <summary>
    /// Index 0 of the array is the least significant bit of the result.
    /// </summary>
    public static ulong BitArrayToU64(BitArray bits)
    {
        ulong result = 0;
        for (var i = 0; i < bits.Length && i < 64; i++)
        {
            if (bits[i])
            {
                result |= 1UL << i;
            }
        }
        return result;
    }
}
