/*
 * Sums bytes as 16-bit unsigned words in the chosen byte order, but into a 32-bit total, so
 * carries between words are kept; the array and range methods check their arguments and pass a
 * span to the span method.
 */
using System;

internal static class WordSum32Checksum
{
    public static uint ComputeWordSum(byte[] bytes, EvbeFen.Endian endian, uint initialSeed = 0)
    {
        return WordSum32Checksum.ComputeWordSumRange(bytes, endian, 0, bytes.Length, initialSeed);
    }

    public static uint ComputeWordSumRange(byte[] arr, EvbeFen.Endian endian, int startIndex, int length, uint initialSeed = 0)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        if (startIndex < 0 || startIndex > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(startIndex));
        if (length < 0 || startIndex + length > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(length));
        return ComputeWordSumSpan(arr.AsSpan(startIndex, length), endian, initialSeed);
    }

    public static uint ComputeWordSumSpan(ReadOnlySpan<byte> arr, EvbeFen.Endian endian, uint initialSeed = 0)
    {
        // Odd lengths are rejected because the words are 16 bits; the 32-bit total does not
        // require a multiple of four.
        if (arr.Length % 2 != 0)
            throw new ArgumentException("Bytes array length needs to be even", nameof(arr));
        var sum = initialSeed;
        var len = arr.Length;
        if (endian != EvbeFen.Endian.Little)
        {
            var i = 0;
            while (i < len)
            {
                // Form the high and low halves of our value
                var midVal = (ushort)(arr[i++] << 8);
                midVal |= arr[i++];

                // Each ushort word widens to uint before the add, so big-endian FF FF FF FF gives
                // 0x1FFFE where the 16-bit sum gives 0xFFFE; the total itself wraps modulo 2^32.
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
