/*
 * Sums 32-bit words read from a byte buffer into a 64-bit total, in little- or big-endian byte
 * order. The array and range overloads check their bounds before slicing a span for the span
 * method, which does the summing. Passing a previous result as sum carries the total on across
 * several calls.
 */
using System;
using EvbeFen;

internal static class WordSumChecksum2
{
    public static ulong ComputeChecksum(byte[] data, Endian endian, ulong sum = 0)
    {
        return ComputeChecksumRange(data, endian, 0, data.Length, sum);
    }

    public static ulong ComputeChecksumRange(byte[] data, Endian endian, int offset, int count, ulong sum = 0)
    {
        if (data is null)
            throw new ArgumentNullException(ResourceText.GetString(5954));
        if (offset < 0 || offset > data.Length)
            throw new ArgumentOutOfRangeException(ResourceText.GetString(5945));
        if (count < 0 || offset + count > data.Length)
            throw new ArgumentOutOfRangeException(ResourceText.GetString(5950));

        return ComputeChecksumSpan(data.AsSpan(offset, count), endian, sum);
    }

    public static ulong ComputeChecksumSpan(ReadOnlySpan<byte> span, Endian endian, ulong sum = 0)
    {
        // Only whole words are read; an empty span passes this check and returns the seed
        // unchanged.
        if (span.Length % 4 != 0)
            throw new ArgumentException(ResourceText.GetString(5943), ResourceText.GetString(5897));

        var length = span.Length;
        // Any Endian value other than Little takes the big-endian branch.
        if (endian == Endian.Little)
        {
            for (var i = 0; i < length;)
            {
                // For bytes 01 02 03 04 this builds 0x04030201; the big-endian branch builds
                // 0x01020304 from the same bytes.
                uint word = span[i++];
                word |= (uint)span[i++] << 8;
                word |= (uint)span[i++] << 16;
                word |= (uint)span[i++] << 24;
                // Each word is added unsigned into a ulong, so the total does not wrap after a few
                // words as a 32-bit sum would.
                sum += word;
            }
        }
        else
        {
            for (var i = 0; i < length;)
            {
                var word = (uint)span[i++] << 24;
                word |= (uint)span[i++] << 16;
                word |= (uint)span[i++] << 8;
                word |= span[i++];
                sum += word;
            }
        }

        return sum;
    }
}
