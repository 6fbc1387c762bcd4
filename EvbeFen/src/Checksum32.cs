/// <summary>
/// Adds a byte sequence as 32-bit words into a uint sum starting from initial; the array and range
/// overloads check the array and range, then pass a span to ComputeChecksum32Span, which reads each
/// word in the byte order given by endian.
/// </summary>
internal static class Checksum32 {
    public static uint ComputeChecksum32(byte[] data, EvbeFen.Endian endian, uint initial = 0u) {
        return ComputeChecksum32Range(data, endian, 0, data.Length, initial);
    }
    public static uint ComputeChecksum32Range(byte[] data, EvbeFen.Endian endian, int offset, int count, uint initial = 0u) {
        byte[] array;
        array = data;
        while (array == null) {
            throw new System.ArgumentNullException(ResourceText.GetString(6039));
        }


        // An offset equal to the length is accepted; with count 0 the sum stays at initial.
        if (offset < 0 || offset > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(6026));
        }
        if (count < 0 || offset + count > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(6019));
        }
        return ComputeChecksum32Span((System.ReadOnlySpan<byte>)System.MemoryExtensions.AsSpan<byte>(data, offset, count), endian, initial);
    }
    public static uint ComputeChecksum32Span(System.ReadOnlySpan<byte> data, EvbeFen.Endian endian, uint initial = 0u) {
        // Each word takes exactly four bytes, so a length not divisible by 4, such as 6, throws
        // before summing.
        while (data.Length % 4 != 0) {
            throw new System.ArgumentException(ResourceText.GetString(6008), ResourceText.GetString(5978));
        }
        // The uint sum keeps only the low 32 bits, so a carry out of bit 31 is dropped.
        uint sum = initial;
        int length = data.Length, index = 0;
        // Little-endian reads {1,2,3,4} as 0x04030201; the other branch reads 0x01020304.
        if (endian == EvbeFen.Endian.Little) {
            while (index < length) {
                uint word = data[index++];
                word |= (uint)data[index++] << 8;
                word |= (uint)data[index++] << 16;
                word |= (uint)data[index++] << 24;
                sum += word;
            }
        }
        else {
            while (index < length) {
                uint word = (uint)data[index++] << 24;
                word |= (uint)data[index++] << 16;
                word |= (uint)data[index++] << 8;
                word |= data[index++];
                sum += word;
            }
        }
        return sum;
    }
}
