/*
 * Encrypts and decrypts byte arrays in 4-byte blocks. Each block is read as two little-endian
 * 16-bit words and passed through a PackedBuffer built from four derived key words. Encrypt pads
 * the tail with the complement of the last data byte, and Decrypt strips trailing copies of its
 * final byte. The two therefore work only as a pair, with the same key.
 */
using System;
using System.Text;
using EvbeFen;

internal static class BlockCipher3
{
    private const int BlockSize = 4;

    /// <summary>
    /// Appended after the caller's key, so DeriveKey always has at least eight bytes to read, even
    /// for a short or empty key.
    /// </summary>
    private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("KEY_SALT_PLACEHOLDER_32_BYTES___");

    public static byte[] Encrypt(byte[] data, byte[] key)
    {
        var keyWords = DeriveKey(key);
        var length = data.Length;
        var blockCount = length / BlockSize;
        var remainder = length % BlockSize;
        // These are the bytes needed to fill the last block: 6 bytes give remainder 2, padding 2
        // and output 8.
        var padding = (BlockSize - remainder) % BlockSize;
        var outputLength = length + padding;
        // When the length is a multiple of 4, one extra byte is added so a pad byte always exists,
        // so 8 bytes give output 9.
        if (padding == 0)
            outputLength++;
        var output = new byte[outputLength];
        // The complement always differs from the last data byte, which lets Decrypt find where
        // padding ends. Data must be non-empty because its last byte is read here.
        var padByte = (byte) ~data[length - 1];
        using var buffer = new PackedBuffer(keyWords);
        var input = new ushort[2];
        var block = new byte[BlockSize];
        var result = new ushort[2];

        for (var index = 0; index < blockCount; index++)
        {
            var offset = index * BlockSize;
            input[0] = EndianConverter.ReadUInt16(data, Endian.Little, offset);
            input[1] = EndianConverter.ReadUInt16(data, Endian.Little, 2 + offset);
            buffer.TransformForward(input, result);
            EndianConverter.WriteUInt16(result[0], Endian.Little, output, offset);
            EndianConverter.WriteUInt16(result[1], Endian.Little, output, 2 + offset);
        }

        if (remainder > 0)
        {
            var offset = blockCount * BlockSize;
            // The whole block is set to the pad byte first, then the leftover data overwrites its
            // start, so only the unused tail keeps the pad value.
            FillBlock(block, padByte);
            Array.Copy(data, offset, block, 0, remainder);
            input[0] = EndianConverter.ReadUInt16(block, Endian.Little, 0);
            input[1] = EndianConverter.ReadUInt16(block, Endian.Little, 2);
            buffer.TransformForward(input, result);
            EndianConverter.WriteUInt16(result[0], Endian.Little, output, offset);
            EndianConverter.WriteUInt16(result[1], Endian.Little, output, 2 + offset);
        }
        else
        {
            // For whole-block input the pad byte is stored unencrypted as the single extra final
            // byte.
            output[outputLength - 1] = padByte;
        }

        return output;
    }

    public static byte[] Decrypt(byte[] data, byte[] key)
    {
        var keyWords = DeriveKey(key);
        var length = data.Length;
        var blockCount = length / BlockSize;
        var remainder = length % BlockSize;
        var output = new byte[length];
        using var buffer = new PackedBuffer(keyWords);
        var result = new ushort[2];
        var input = new ushort[2];

        for (var index = 0; index < blockCount; index++)
        {
            var offset = index * BlockSize;
            input[0] = EndianConverter.ReadUInt16(data, Endian.Little, offset);
            input[1] = EndianConverter.ReadUInt16(data, Endian.Little, 2 + offset);
            buffer.TransformInverse(input, result);
            EndianConverter.WriteUInt16(result[0], Endian.Little, output, offset);
            EndianConverter.WriteUInt16(result[1], Endian.Little, output, 2 + offset);
        }

        // A trailing partial block is copied as is. From Encrypt this is the lone plain pad byte
        // of the multiple-of-4 case.
        if (remainder != 0)
            Array.Copy(data, length - remainder, output, length - remainder, remainder);

        var last = length - 1;
        var padByte = output[last];
        // Walks back past every byte equal to the final one. In the 6-byte example the two pad
        // bytes are dropped and the loop stops at data byte 5, their complement, leaving 6 bytes.
        while (output[last] == padByte)
            last--;
        Array.Resize(ref output, last + 1);
        return output;
    }

    private static ushort[] DeriveKey(byte[] key)
    {
        var material = new byte[key.Length + KeySalt.Length];
        key.CopyTo(material, 0);
        KeySalt.CopyTo(material, key.Length);
        var keyWords = new ushort[4];
        // Only the first 8 bytes of key plus salt are used. A 3-byte key supplies bytes 0 to 2 and
        // the salt fills bytes 3 to 7, while any key bytes past the eighth are ignored.
        for (var index = 0; index < keyWords.Length; index++)
            keyWords[index] = EndianConverter.ReadUInt16(material, Endian.Little, 2 * index);
        return keyWords;
    }

    private static void FillBlock(byte[] block, byte value)
    {
        for (var index = 0; index < block.Length; index++)
            block[index] = value;
    }
}
