/*
 * Sums bytes as 16-bit unsigned words in the chosen byte order into a 16-bit total that wraps; the
 * array and range methods check their arguments and pass a span to the span method.
 */
using System;

internal static class WordSum16Checksum
{
    public static ushort ComputeWordSum16(byte[] bytes, EvbeFen.Endian endian, ushort initialSeed = 0)
    {
        return WordSum16Checksum.ComputeWordSum16Range(bytes, endian, 0, bytes.Length, initialSeed);
    }

    public static ushort ComputeWordSum16Range(byte[] arr, EvbeFen.Endian endian, int startIndex, int length, ushort initialSeed = 0)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (startIndex < 0 || startIndex > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(startIndex));
        if (length < 0 || startIndex + length > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(length));
        return ComputeWordSum16Span(arr.AsSpan(startIndex, length), endian, initialSeed);
    }

    public static ushort ComputeWordSum16Span(ReadOnlySpan<byte> arr, EvbeFen.Endian endian, ushort initialSeed = 0)
    {
        // Odd lengths are rejected, so each loop pass reads a full pair of bytes.
        if (arr.Length % 2 != 0)
            throw new ArgumentException("Bytes array length needs to be even", nameof(arr));
        var sum = initialSeed;
        var len = arr.Length;
        // Byte orders other than Little read the first byte as the high half: bytes 12 34 give
        // 0x1234 here and 0x3412 in the little-endian branch.
        if (endian != EvbeFen.Endian.Little)
        {
            var i = 0;
            while (i < len)
            {
                // Form the high and low halves of our value
                var midVal = (ushort)(arr[i++] << 8);
                midVal |= arr[i++];

                // The total wraps modulo 65536, so 0xFFFF plus 0x0002 gives 0x0001 and the carry
                // is lost.
                sum += midVal;
            }
        }
        else
        {
            var i = 0;
            while (i < len)
            {
                // Form the high and low halves of our value
                var midVal = (ushort)arr[i++];
                midVal |= (ushort)(arr[i++] << 8);

                sum += midVal;
            }
        }
        return sum;
    }
}
