/*
 * Computes one check byte from exactly eight data bytes with a Hamming-style layout. The bytes are
 * unpacked into a bit list, seven zero check bits are inserted, and each check bit is set so its
 * covered positions have even parity. An overall parity bit is then appended, and the eight check
 * bits are packed into the result. The helpers share and change the one list, so they must run in
 * this order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

internal static class ParityByteCoder
{
    public static byte ComputeParityByte(byte[] bytes)
    {
        if (bytes is null)
            throw new ArgumentNullException(nameof(bytes));
        if (bytes.Length != 8)
            throw new ArgumentOutOfRangeException(nameof(bytes));

        // The list holds 64 data bits here; the next step grows it to 71 and the one after to 72.
        var list = BytesToBitsBlankimpl(bytes);
        ExpandBitBlankimpl(list);
        AddParityBlankimpl(list);
        return BitsToByteBlankimpl(list);
    }

    private static List<bool> BytesToBitsBlankimpl(byte[] @this)
    {
        var bits = new List<bool>();
        // Bytes are taken from last to first and bits from least significant up, so the last
        // byte's bit 0 becomes list index 0.
        foreach (byte b in @this.Reverse())
        {
            bits.Add((b & (1 << 0)) != 0);
            bits.Add((b & (1 << 1)) != 0);
            bits.Add((b & (1 << 2)) != 0);
            bits.Add((b & (1 << 3)) != 0);
            bits.Add((b & (1 << 4)) != 0);
            bits.Add((b & (1 << 5)) != 0);
            bits.Add((b & (1 << 6)) != 0);
            bits.Add((b & (1 << 7)) != 0);
        }

        return bits;
    }

    private static void ExpandBitBlankimpl(List<bool> @this)
    {
        // Ascending inserts each shift the later data, so the zeros end at indices 0, 1, 3, 7, 15,
        // 31 and 63. Those are the 1-based positions 1, 2, 4 through 64.
        @this.Insert(0, false);
        @this.Insert(1, false);
        @this.Insert(3, false);
        @this.Insert(7, false);
        @this.Insert(15, false);
        @this.Insert(31, false);
        @this.Insert(63, false);

        FlipBitBlankimpl(@this, 0);
        FlipBitBlankimpl(@this, 1);
        FlipBitBlankimpl(@this, 2);
        FlipBitBlankimpl(@this, 3);
        FlipBitBlankimpl(@this, 4);
        FlipBitBlankimpl(@this, 5);
        FlipBitBlankimpl(@this, 6);
    }

    private static void FlipBitBlankimpl(List<bool> @this, int value)
    {
        var mask = 1 << value;
        var parityIndex = mask - 1;
        var longCntr = 0;

        for (var i = 0; i < 71; i++)
        {
            // Position i+1 is 1-based. For value 2 the mask is 4, which covers positions 4–7,
            // 12–15 and so on. Each check bit lies only in its own group and is still false when
            // counted, so the order of the seven calls does not matter.
            if ((i + 1 & mask) != 0 && @this[i])
                longCntr++;
        }

        if ((longCntr & 0x01) != 0)
            @this[parityIndex] = !@this[parityIndex];
    }

    private static void AddParityBlankimpl(List<bool> @this)
    {
        // The new bit at index 71 is false when counted, so toggling it on an odd count makes the
        // number of set bits among all 72 even.
        @this.Insert(71, false);

        var sum = 0;
        for (var i = 0; i < 72; i++)
        {
            if (@this[i])
                sum++;
        }

        if ((sum & 0x01) != 0)
            @this[71] = !@this[71];
    }

    private static byte BitsToByteBlankimpl(List<bool> @this)
    {
        // Only the check bits are kept: position 1 goes to bit 7 and the overall parity to bit 0.
        return (byte)((@this[0] ? 1 : 0) << 7 | (@this[1] ? 1 : 0) << 6 | (@this[3] ? 1 : 0) << 5 |
                      (@this[7] ? 1 : 0) << 4 | (@this[15] ? 1 : 0) << 3 | (@this[31] ? 1 : 0) << 2 |
                      (@this[63] ? 1 : 0) << 1 | (@this[71] ? 1 : 0) << 0);
    }
}
