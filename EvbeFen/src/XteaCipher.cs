/// <summary>
/// Encrypts and decrypts byte arrays in 8-byte blocks, each handled as two little-endian 32-bit
/// words and passed through a KeySchedule built from the four words BuildKey derives. Encrypt pads
/// with a byte that differs from the input's last byte. That byte either fills the final partial
/// block or is appended unencrypted when the length is already a multiple of 8. Decrypt reverses
/// the full blocks, copies any trailing partial bytes as they are, and trims the trailing run equal
/// to the final byte.
/// </summary>
internal static class XteaCipher {
    private const int BlockSize = 8;
    public static byte[] Encrypt(byte[] data, byte[] keyBytes) {
        uint[] result, key;
        byte[] lastBlock;
        int blockIndex, offset, tailOffset;
        key = BuildKey(keyBytes);
        int length = data.Length;
        int blockCount = length / 8;
        int remainder = length % 8;
        // Bytes needed to reach a multiple of 8: a length of 13 gives remainder 5 and padding 3,
        // for a 16-byte output, while a length of 16 gives padding 0.
        int padding = (8 - remainder) % 8;
        int outputLength = length + padding;
        // With no partial block to pad, one extra byte carries the marker, so 16 input bytes
        // become 17 and Decrypt always has padding to strip.
        if (padding == 0) {
            outputLength++;
        }
        byte[] output = new byte[outputLength];
        // The complement of the last input byte never equals that byte, so Decrypt's trim stops
        // exactly at the real data.
        byte padByte = (byte)~data[length - 1];
        uint[] block = new uint[2];
        result = new uint[2];
        lastBlock = new byte[8];
        using (KeySchedule schedule = new KeySchedule(key)) {
            for (blockIndex = 0; blockIndex < blockCount; blockIndex++) {
                offset = blockIndex * 8;
                // Read block from input array.
                block[0] = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Little, offset);
                block[1] = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Little, offset + 4);
                // Encrypt block.
                schedule.EncryptBlock(block, result);
                // Write encrypted block to output array.
                EndianConverter.WriteUInt32Alt(result[0], EvbeFen.Endian.Little, output, offset);
                EndianConverter.WriteUInt32Alt(result[1], EvbeFen.Endian.Little, output, offset + 4);
            }
            // If data that wasn't a complete block is left...
            if (remainder > 0) {
                // Pad block, then copy remaining data into it.
                tailOffset = blockCount * 8;
                // Prefill with the pad byte so that the bytes after the copied remainder carry the
                // marker, three of them for a 13-byte input.
                Fill(lastBlock, padByte);
                System.Array.Copy(data, tailOffset, lastBlock, 0, remainder);
                // Encrypt block.
                block[0] = EndianConverter.ReadUInt32Alt(lastBlock, EvbeFen.Endian.Little, 0);
                block[1] = EndianConverter.ReadUInt32Alt(lastBlock, EvbeFen.Endian.Little, 4);
                schedule.EncryptBlock(block, result);
                // Write encrypted block to output array.
                EndianConverter.WriteUInt32Alt(result[0], EvbeFen.Endian.Little, output, tailOffset);
                EndianConverter.WriteUInt32Alt(result[1], EvbeFen.Endian.Little, output, tailOffset + 4);
            }
            else {
                // Append the marker byte that decryption strips.
                output[outputLength - 1] = padByte;
            }
        }
        return output;
    }
    public static byte[] Decrypt(byte[] data, byte[] keyBytes) {
        uint[] key;
        byte[] output;
        int last, trimmedLength;
        byte padByte;
        uint[] block, result;
        key = BuildKey(keyBytes);
        int length = data.Length;
        int blockCount = length / 8;
        int remainder = length % 8;
        output = new byte[length];
        result = new uint[2];
        using (KeySchedule schedule = new KeySchedule(key)) {
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++) {
                block = new uint[2];
                block[0] = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Little, blockIndex * 8);
                block[1] = EndianConverter.ReadUInt32Alt(data, EvbeFen.Endian.Little, 4 + (blockIndex * 8));
                schedule.DecryptBlock(block, result);
                EndianConverter.WriteUInt32Alt(result[0], EvbeFen.Endian.Little, output, blockIndex * 8);
                EndianConverter.WriteUInt32Alt(result[1], EvbeFen.Endian.Little, output, 4 + (blockIndex * 8));
            }
            // A leftover shorter than a block, such as the single marker byte Encrypt appends, is
            // copied without decryption.
            if (remainder != 0) {
                System.Array.Copy(data, length - remainder, output, length - remainder, remainder);
            }
            last = length - 1;
            // The final byte is taken as the pad value; for a 13-byte original, the last three
            // decrypted bytes match it and are dropped.
            padByte = output[last];
            while ((output[last] == padByte)) {
                last--;
            }
            trimmedLength = last + 1;
            System.Array.Resize(ref output, trimmedLength);
        }
        return output;
    }
    private static uint[] BuildKey(byte[] keyBytes) {
        uint[] key;
        int index;
        // Appending KeyPadding gives at least 16 bytes even for an empty key; only the first 16
        // are read, so shorter keys are completed from KeyPadding and key bytes past the 16th are
        // ignored.
        byte[] material = new byte[keyBytes.Length + KeyPadding.Length];
        key = new uint[4];
        keyBytes.CopyTo(material, 0);
        KeyPadding.CopyTo(material, keyBytes.Length);
        for (index = 0; (index < key.Length); index++) {
            key[index] = EndianConverter.ReadUInt32Alt(material, EvbeFen.Endian.Little, 4 * index);
        }
        return key;
    }
    private static void Fill(byte[] buffer, byte value) {
        int index = 0;
        while ((index < buffer.Length)) {
            buffer[index] = value;
            index++;
        }
    }
    private static readonly byte[] KeyPadding = new byte[32];
}
