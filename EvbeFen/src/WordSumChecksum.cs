/// <summary>
/// Sums a byte sequence as 16-bit words into a 32-bit total; as in the other checksum classes, the
/// array and range overloads validate and delegate to ComputeWordSumSpan, which reads words in the
/// byte order given by endian.
/// </summary>
internal static class WordSumChecksum {
    public static uint ComputeWordSum(byte[] data, EvbeFen.Endian endian, uint initial = 0u) {
        return ComputeWordSumRange(data, endian, 0, data.Length, initial);
    }
    public static uint ComputeWordSumRange(byte[] data, EvbeFen.Endian endian, int offset, int count, uint initial = 0u) {
        byte[] array;
        array = data;
        while (array == null) {
            throw new System.ArgumentNullException(ResourceText.GetString(5635));
        }


        if (offset < 0 || offset > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(5638));
        }
        if (count < 0 || offset + count > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(6143));
        }
        return ComputeWordSumSpan((System.ReadOnlySpan<byte>)System.MemoryExtensions.AsSpan<byte>(data, offset, count), endian, initial);
    }
    public static uint ComputeWordSumSpan(System.ReadOnlySpan<byte> data, EvbeFen.Endian endian, uint initial = 0u) {
        // Words are two bytes each, so an odd length throws.
        while (data.Length % 2 != 0) {
            throw new System.ArgumentException(ResourceText.GetString(6132), ResourceText.GetString(6102));
        }
        // Unlike a 16-bit sum, the uint total keeps carries: words 0xFFFF and 0x0001 sum to
        // 0x10000 rather than 0.
        uint sum = initial;
        int length = data.Length, index = 0;
        // Little-endian makes the first byte low, so {0x12,0x34} adds 0x3412; the other branch
        // adds 0x1234.
        if (endian == EvbeFen.Endian.Little) {
            while (index < length) {
                ushort word = data[index++];
                word |= (ushort)(data[index++] << 8);
                sum += word;
            }
        }
        else {
            while (index < length) {
                ushort word = (ushort)(data[index++] << 8);
                word |= data[index++];
                sum += word;
            }
        }
        return sum;
    }
}
