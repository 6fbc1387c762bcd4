/*
 * Computes 32-bit FNV-1a hashes of byte sequences one byte at a time, from the standard offset
 * basis or from a caller-supplied seed.
 */
using System.Collections.Generic;

internal static class FnvHash
{
    // FNV-1a 32-bit constants
    private const uint OffsetBasis = 2166136261;
    private const uint Prime = 16777619;

    /// <summary>
    /// The multiplication wraps modulo 2^32 in C#'s default unchecked context.
    /// </summary>
    public static uint HashStep(uint hash, byte value)
    {
        // hash = (hash ^ byte) * FNV prime
        return (hash ^ value) * Prime;
    }

    public static uint HashBytes(uint seed, IEnumerable<byte> data)
    {
        uint value = seed;
        foreach (byte num in data)
        {
            value = HashStep(value, num);
        }
        return value;
    }

    public static uint ComputeHash(IEnumerable<byte> data)
    {
        return HashBytes(OffsetBasis, data);
    }
}
