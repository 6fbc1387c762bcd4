/*
 * Stateless byte helpers: bit rotations for 32-, 16- and 8-bit values, a formatter that joins a
 * byte range into one string using format strings from ResourceText, and a naive forward search
 * for one byte sequence inside another.
 */
using System;
using System.Text;

internal static class ByteUtils
{
    public static uint RotateLeft32(uint value, int shift) { return (value << shift) | (value >> 32 - shift); }
    /// <summary>
    /// The ushort and byte operands are promoted to int before shifting, so bits pushed past the
    /// type's width survive until the final cast drops them. For example, RotateLeft8(0x81, 1)
    /// gives 0x102 | 0x01 = 0x103, which casts to 0x03.
    /// </summary>
    public static ushort RotateLeft16(ushort value, int shift) { return (ushort)((value << shift) | (value >> 16 - shift)); }
    public static byte RotateLeft8(byte value, int shift) { return (byte)((value << shift) | (value >> 8 - shift)); }
    public static uint RotateRight32(uint value, int shift) { return (value >> shift) | (value << 32 - shift); }
    public static ushort RotateRight16(ushort value, int shift) { return (ushort)((value >> shift) | (value << 16 - shift)); }
    public static byte RotateRight8(byte value, int shift) { return (byte)((value >> shift) | (value << 8 - shift)); }



    public static string ToHexString(byte[] bytes, int length = -1)
    {
        if (bytes == null) { throw new ArgumentNullException(ResourceText.GetString(5069)); }




        // -1 means the whole array; an empty array yields an empty string.
        if (length == -1)
            length = bytes.Length;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            // The first byte uses its own format string, so anything placed between items appears
            // only between bytes.
            if (sb.Length == 0)
                sb.Append(String.Format(ResourceText.GetString(5056), bytes[i]));
            else
                sb.Append(String.Format(ResourceText.GetString(5049), bytes[i]));
        }

        return sb.ToString();
    }







    public static int IndexOfSequence(byte[] pattern, byte[] source, int startIndex = 0)
    {
        if (pattern == null) { throw new ArgumentNullException(ResourceText.GetString(5041)); }
        if (source == null) { throw new ArgumentNullException(ResourceText.GetString(5033)); }
        if (pattern.Length == 0) { throw new ArgumentException(ResourceText.GetString(5036), ResourceText.GetString(5041)); }
        if (source.Length == 0) { throw new ArgumentException(ResourceText.GetString(5036), ResourceText.GetString(5033)); }
        if (startIndex > source.Length)
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(5010));
        // lastStart is the last offset where the whole pattern still fits. When the pattern is
        // longer than source it is negative and -1 is returned.
        int patternLength = pattern.Length, lastStart = source.Length - patternLength;
        for (; startIndex <= lastStart; startIndex++)
        {
            for (int i = 0; i < patternLength; i++)
            {
                if (source[startIndex + i] != pattern[i])
                    break;
                // Only reached once every pattern byte matched; pattern {2,3} in {1,2,3} fails at
                // offset 0 and returns 1.
                if (i == patternLength - 1) { return startIndex; }
            }
        }

        return -1;
    }
}
