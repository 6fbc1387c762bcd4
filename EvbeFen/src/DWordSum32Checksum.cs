/*
 * Sums bytes as 32-bit unsigned words in the chosen byte order into a wrapping 32-bit total,
 * starting from the optional seed; the array and range methods check their arguments and pass a
 * span to the span method, which does all the summing.
 */
using System;

internal static class DWordSum32Checksum
{
    public static uint ComputeDWordSum(byte[] bytes, EvbeFen.Endian endian, uint initialSeed = 0)
    {
        return DWordSum32Checksum.ComputeDWordSumRange(bytes, endian, 0, bytes.Length, initialSeed);
    }

    public static uint ComputeDWordSumRange(byte[] arr, EvbeFen.Endian endian, int startIndex, int length, uint initialSeed = 0)
    {
        if (arr == null)
            throw new ArgumentNullException(nameof(arr));
        // startIndex may equal the array length; with a length of zero this gives an empty span,
        // and the seed comes back unchanged.
        if (startIndex < 0 || startIndex > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(startIndex));
        if (length < 0 || startIndex + length > arr.Length)
            throw new ArgumentOutOfRangeException(nameof(length));
        return ComputeDWordSumSpan(arr.AsSpan(startIndex, length), endian, initialSeed);
    }

    public static uint ComputeDWordSumSpan(ReadOnlySpan<byte> arr, EvbeFen.Endian endian, uint initialSeed = 0)
    {
        // A length that is not a multiple of four is rejected rather than padded, so every pass of
        // either loop reads four whole bytes.
        if (arr.Length % 4 != 0)
            throw new ArgumentException("Bytes array length needs to be a multiple of four.", nameof(arr));
        var sum = initialSeed;
        var len = arr.Length;
        // Any byte order other than Little is read big-endian: bytes 01 02 03 04 give 0x01020304
        // here and 0x04030201 in the other branch.
        if (endian != EvbeFen.Endian.Little)
        {
            var i = 0;
            while (i < len)
            {
                // Form our value from its four bytes
                var midVal = (uint)arr[i++] << 24;
                midVal |= (uint)arr[i++] << 16;
                midVal |= (uint)arr[i++] << 8;
                midVal |= arr[i++];

                // In the default unchecked context the addition wraps modulo 2^32, so any carry
                // out of the top bit is dropped.
                sum += midVal;
            }
        }
        else
        {
            var i = 0;
            while (i < len)
            {
                // Form our value from its four bytes
                var midVal = (uint)arr[i++];
                midVal |= (uint)arr[i++] << 8;
                midVal |= (uint)arr[i++] << 16;
                midVal |= (uint)arr[i++] << 24;

                sum += midVal;
            }
        }
        return sum;
    }
}
