/*
 * Adds every byte into a 16-bit unsigned accumulator that wraps modulo 65536. The array and range
 * overloads check their arguments, then pass a span slice to the span method. The optional crc
 * seed lets a caller continue a running sum across several calls.
 */
using System;

internal static class Checksum16Calculator
{
    public static ushort ComputeChecksum16(byte[] arr, ushort crc = 0)
    {
        return ComputeChecksum16Range(arr, 0, arr.Length, crc);
    }

    public static ushort ComputeChecksum16Range(byte[] arr, int offset, int count, ushort crc = 0)
    {
        if (arr is null)
            throw new ArgumentNullException(nameof(arr));
        if (offset < 0 || offset > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));
        // Together with the offset check, this keeps the slice inside the array; a zero count is
        // allowed and returns the seed unchanged.
        if (count < 0 || offset + count > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(count));

        return ComputeChecksum16Span(arr.AsSpan(offset, count), crc);
    }

    public static ushort ComputeChecksum16Span(ReadOnlySpan<byte> span, ushort crc = 0)
    {
        foreach (var b in span)
            crc += b;
        return crc;
    }
}
