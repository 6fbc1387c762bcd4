/// <summary>
/// Adds every byte of an array, a range of it, or a span into a single byte starting from initial;
/// the array overloads validate their arguments and delegate to ComputeChecksum8Span.
/// </summary>
internal static class Checksum8 {
    public static byte ComputeChecksum8(byte[] data, byte initial = 0) {
        return ComputeChecksum8Range(data, 0, data.Length, initial);
    }
    public static byte ComputeChecksum8Range(byte[] data, int offset, int count, byte initial = 0) {
        byte[] array;
        array = data;
        while (array == null) {
            throw new System.ArgumentNullException(ResourceText.GetString(5969));
        }


        // Offset may equal the length, so an empty range at the end is valid and returns initial.
        if (offset < 0 || offset > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(5972));
        }
        if (count < 0 || offset + count > data.Length) {
            throw new System.ArgumentOutOfRangeException(ResourceText.GetString(5965));
        }
        return ComputeChecksum8Span((System.ReadOnlySpan<byte>)System.MemoryExtensions.AsSpan<byte>(data, offset, count), initial);
    }
    public static byte ComputeChecksum8Span(System.ReadOnlySpan<byte> data, byte initial = 0) {
        byte sum = initial;
        System.ReadOnlySpan<byte> bytes = data;
        for (int index = 0; index < bytes.Length; index++) {
            byte value = bytes[index];
            // The byte sum keeps only the low 8 bits: 0xF0 plus 0x20 gives 0x10.
            sum += value;
        }
        return sum;
    }
}
