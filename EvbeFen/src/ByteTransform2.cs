/// <summary>
/// Each byte goes through a reversible mapping. ShuffleBits swaps bits 0, 2 and 4 with bits 3, 5
/// and 7, and bit 1 with bit 6, so applying it twice restores the byte. Permute then XORs with 60
/// and adds 165 modulo 256, and Unpermute undoes these steps in reverse order.
/// </summary>
internal static class ByteTransform2 {
    public static byte Permute(byte value) {
        return (byte)((ShuffleBits(value) ^ 60) + 165);
    }
    public static byte Unpermute(byte value) {
        return ShuffleBits((byte)((value - 165) ^ 60));
    }
    public static byte[] PermuteArray(byte[] data) {
        int index;
        byte[] result = new byte[data.Length];
        for (index = 0; (index < data.Length); index++) {
            result[index] = Permute(data[index]);
        }
        return result;
    }
    public static byte[] UnpermuteArray(byte[] data) {
        int index;
        byte[] result = new byte[data.Length];
        for (index = 0; (index < data.Length); index++) {
            result[index] = Unpermute(data[index]);
        }
        return result;
    }
    private static byte ShuffleBits(byte value) {
        return (byte)(((value & 21) << 3) 
                    | (((value & 64) >> 5) 
                    | (((value & 168) >> 3) | ((value & 2) << 5))));
    }
}
