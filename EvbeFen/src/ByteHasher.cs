/// <summary>
/// Hashes a byte array to 32 bits: each 4-byte word is scrambled by multiply and rotate, mixed into
/// the running hash started from seed, then a shift-xor-multiply finalizer spreads the bits.
/// </summary>
internal static class ByteHasher {
    public static uint Hash(byte[] data, uint seed = 0u) {
        uint hash = seed;
        uint position = 0u;
        uint word;
        while (TryReadWord(data, ref position, out word)) {
            word *= 3432918353u;
            word = ByteUtils.RotateLeft32(word, 15);
            word *= 461845907u;
            hash ^= word;
            hash = ByteUtils.RotateLeft32(hash, 13) * 5u + 3864292196u;
        }
        hash ^= hash >> 16;
        hash *= 2246822507u;
        hash ^= hash >> 13;
        hash *= 3266489909u;
        hash ^= hash >> 16;
        return hash;
    }

    /// <summary>
    /// Reads four bytes big-endian and advances position by four; missing tail bytes count as zero,
    /// so {1,2,3} yields 0x01020300.
    /// </summary>
    private static bool TryReadWord(byte[] data, ref uint position, out uint word) {
        word = 0u;
        if ((long)position >= data.Length) {
            return false;
        }
        for (int i = 0; i < 4; i++) {
            word <<= 8;
            if ((long)position < data.Length) {
                word |= data[(int)position];
            }
            position += 1u;
        }
        return true;
    }
}
