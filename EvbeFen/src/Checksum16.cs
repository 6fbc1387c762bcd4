/// <summary>
/// Adds a byte sequence as 16-bit words into a ushort sum starting from initial; the array and
/// range overloads validate their arguments and pass a span to ComputeChecksum16Span, which reads
/// each word in the byte order given by endian.
/// </summary>
internal static class Checksum16 {
    public static ushort ComputeChecksum16(byte[] data, EvbeFen.Endian endian, ushort initial = 0) {
        return ComputeChecksum16Range(data, endian, 0, data.Length, initial);
    }
    public static ushort ComputeChecksum16Range(byte[] data, EvbeFen.Endian endian, int offset, int count, ushort initial = 0) {
        byte[] array;
        array = data;
        while (array == null) {
            throw new System.ArgumentNullException(ResourceText.GetString(6093));
        }


        // Offset may equal the array length, which with count 0 gives an empty range whose result
        // is just initial.
        if (offset < 0 || offset > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(6080));
        }
        if (count < 0 || offset + count > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(6073));
        }
        return ComputeChecksum16Span((System.ReadOnlySpan<byte>)System.MemoryExtensions.AsSpan<byte>(data, offset, count), endian, initial);
    }
    public static ushort ComputeChecksum16Span(System.ReadOnlySpan<byte> data, EvbeFen.Endian endian, ushort initial = 0) {
        // Only whole two-byte words are summed, so an odd length is rejected before any byte is
        // read.
        while (data.Length % 2 != 0) {
            throw new System.ArgumentException(ResourceText.GetString(6078), ResourceText.GetString(6032));
        }
        ushort sum = initial;
        int length = data.Length, index = 0;
        // Little-endian puts the first byte low: {0x12,0x34} adds 0x3412, while the big-endian
        // branch adds 0x1234.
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
