/*
 * Computes a 32-bit hash in the MurmurHash3 style: each 4-byte block is mixed into the running
 * state, and a finalization mix spreads the bits. An instance may take several spans before
 * GetHashValue, which reads the state without changing it.
 */
using System;

internal class HashAccumulator32
{
    // The running hash state, initialised with the seed.
    private uint seed = 0;

    public HashAccumulator32() : this(0)
    { }

    public HashAccumulator32(uint newSeed)
    {
        seed = newSeed;
    }

    /// <summary>
    /// Mixes the specified data into the running hash.
    /// Credit: https://en.wikipedia.org/wiki/MurmurHash#Algorithm.
    /// </summary>
    /// <param name="data">The data source.</param>
    public void ProcessBytes(ReadOnlySpan<byte> data)
    {
        var i = 0;
        uint k;
        // Blocks are read big-endian, and a short last block is zero-padded in its low bytes, so
        // AB CD gives k = 0xABCD0000. Feeding spans in pieces therefore differs from feeding them
        // joined, unless each piece's length is a multiple of four.
        while (CanRead(data, ref i, out k))
        {
            k = k * 3432918353;
            k = ByteUtilities.RotateLeft(k, 15);
            k = k * 461845907;

            seed = seed ^ k;
            seed = ByteUtilities.RotateLeft(seed, 13) * 5 + 3864292196;
        }
    }

    public uint GetHashValue()
    {
        // finalization mix - force all bits of a hash block to avalanche
        var h = seed;
        h ^= h >> 16;
        h *= 0x85ebca6b;
        h ^= h >> 13;
        h *= 0xc2b2ae35;
        h ^= h >> 16;
        return h;
    }

    public static uint ComputeHash(byte[] data, uint newSeed = 0)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));
        return ComputeHashSpan(data.AsSpan(), newSeed);
    }

    public static uint ComputeHashSpan(ReadOnlySpan<byte> data, uint newSeed = 0)
    {
        var tool = new HashAccumulator32(newSeed);
        tool.ProcessBytes(data);
        return tool.GetHashValue();
    }

    private static bool CanRead(ReadOnlySpan<byte> data, ref int offset, out uint byteToRead)
    {
        byteToRead = 0;
        // Empty input yields no blocks, so the hash is just the finalized seed.
        if (offset >= data.Length)
            return false;

        for (var i = 0; i < 4; i++)
        {
            byteToRead = byteToRead << 8;
            if (offset < data.Length)
                byteToRead |= data[offset];
            offset++;
        }
        return true;
    }
}
