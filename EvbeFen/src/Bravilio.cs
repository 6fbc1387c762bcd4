/*
 * Provides three reversible byte transforms and two block ciphers that work on pairs of words.
 * BlockModeCodec turns a byte key into four 16-bit words and builds a Word16BlockCipher from them.
 * It then runs that cipher over 4-byte chunks, padding a partial tail with a byte that differs
 * from the message's last byte so decryption can strip it. ChainXorCodec chains each byte with the
 * previous output byte, and KeystreamCipher XORs a buffer with 64-byte blocks made by hashing key,
 * nonce and a block counter. Word32BlockCipher mirrors Word16BlockCipher with 32-bit words and
 * more rounds, and both wipe their round keys on Dispose.
 */
using System;
using EvbeFen;

/// <summary>
/// Cipher on two 16-bit words. The constructor derives 22 round keys from four key words, and each
/// block then passes through 22 add-rotate-xor rounds. Decryption applies the exact inverse rounds
/// with the keys in reverse order.
/// </summary>
internal class Word16BlockCipher : IDisposable
{
    private const int RoundCount = 22;

    public const int KeyWordCount = 4;

    private bool disposed;

    /// <summary>
    /// roundKeys[0] is key word 0, and entries 1 to 21 are the successive values of that word after
    /// it is mixed with the other three key words.
    /// </summary>
    private ushort[] roundKeys = new ushort[RoundCount];

    /// <summary>
    /// Only block[0..3] are read, so block must have at least four elements. array[3] is never
    /// written, because the indices cycle through num2 % 3.
    /// </summary>
    public Word16BlockCipher(ushort[] block)
    {
        ushort value = block[0];
        ushort[] array = new ushort[KeyWordCount];
        for (ushort num = 0; num < 3; num++)
        {
            array[num] = block[1 + num];
        }

        roundKeys[0] = value;
        // Each schedule step runs one encryption round with the step number as its round key,
        // mixing one of the three rotating words into value; for example, step 4 uses array[1].
        // The new value becomes the next round key.
        for (ushort num2 = 0; num2 < 21; num2++)
        {
            EncryptRound(ref array[num2 % 3], ref value, num2);
            roundKeys[1 + num2] = value;
        }
    }

    /// <summary>
    /// output[0] is the left word and output[1] the right one. Copying before the rounds lets input
    /// and output be the same array.
    /// </summary>
    public void EncryptBlock(ushort[] input, ushort[] output)
    {
        output[0] = input[0];
        output[1] = input[1];
        uint num = 0u;
        for (int i = 0; i < 22; i++)
        {
            EncryptRound(ref output[1], ref output[0], roundKeys[num]);
            num++;
        }
    }

    /// <summary>
    /// Runs DecryptRound with roundKeys 21 down to 0, so decrypting EncryptBlock's output gives
    /// back the original two words.
    /// </summary>
    public void DecryptBlock(ushort[] input, ushort[] output)
    {
        output[0] = input[0];
        output[1] = input[1];
        uint num = 21u;
        for (int i = 0; i < 22; i++)
        {
            DecryptRound(ref output[1], ref output[0], roundKeys[num]);
            num--;
        }
    }

    /// <summary>
    /// In one round the right word is rotated right by 7, added to the left word modulo 65536 and
    /// XORed with the key; the left word is then rotated left by 2 and XORed with the new right
    /// word. The ushort casts make the sum wrap at 16 bits.
    /// </summary>
    private void EncryptRound(ref ushort r, ref ushort l, ushort key)
    {
        r = ByteUtilities.RotateRight(r, 7);
        r = (ushort)(r + l);
        r = (ushort)(r ^ key);
        l = ByteUtilities.RotateLeft(l, 2);
        l = (ushort)(l ^ r);
    }

    /// <summary>
    /// Undoes EncryptRound step by step in reverse order. XOR with the new right word recovers the
    /// rotated left word, and rotating right by 2 restores it. XOR with the key, subtraction and a
    /// left rotation by 7 then rebuild the old right word.
    /// </summary>
    private void DecryptRound(ref ushort r, ref ushort l, ushort key)
    {
        l = (ushort)(l ^ r);
        l = ByteUtilities.RotateRight(l, 2);
        r = (ushort)(r ^ key);
        r = (ushort)(r - l);
        r = ByteUtilities.RotateLeft(r, 7);
    }

    private static void Wipe(ushort[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = ushort.MaxValue;
        }
    }

    /// <summary>
    /// Overwrites the round keys with all ones once; the disposed flag makes any later call do
    /// nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            Wipe(roundKeys);
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }
}

/// <summary>
/// Byte-level wrapper around Word16BlockCipher that works in 4-byte blocks, each read as two
/// little-endian 16-bit words.
/// </summary>
internal static class BlockModeCodec
{
    private const int BlockSize = 4;

    private static readonly byte[] keyPadding = new byte[32];

    /// <summary>
    /// Input must be non-empty, because its last byte is read for the pad value. The output is the
    /// input length rounded up to a multiple of 4, or one byte longer when it already is one; for
    /// example, 5 bytes become 8 and 4 bytes become 5.
    /// </summary>
    public static byte[] EncryptMessage(byte[] array, byte[] arrayKey)
    {
        ushort[] key = BuildKey(arrayKey);
        int num = array.Length;
        int num2 = num / 4;
        int num3 = num % 4;
        int num4 = (4 - num3) % 4;
        int num5 = num + num4;
        if (num4 == 0)
        {
            num5++;
        }

        byte[] array2 = new byte[num5];
        // The pad byte is the complement of the last plaintext byte, so it can never equal it.
        // DecryptMessage relies on this to find where the padding starts.
        byte b = (byte)(~array[num - 1]);
        using (Word16BlockCipher blowFish = new Word16BlockCipher(key))
        {
            ushort[] array3 = new ushort[2];
            ushort[] output = new ushort[2];
            byte[] array4 = new byte[4];
            for (int i = 0; i < num2; i++)
            {
                int num6 = i * 4;
                array3[0] = EndianBitConverter.ConvertTo16(array, Endian.Little, num6);
                array3[1] = EndianBitConverter.ConvertTo16(array, Endian.Little, 2 + num6);
                blowFish.EncryptBlock(array3, output);
                EndianBitConverter.ConvertFrom16(output[0], Endian.Little, array2, num6);
                EndianBitConverter.ConvertFrom16(output[1], Endian.Little, array2, 2 + num6);
            }

            // A partial tail is copied into a block prefilled with the pad byte and encrypted
            // whole, so a 5-byte input ends as two full encrypted blocks.
            if (num3 > 0)
            {
                int num7 = num2 * 4;
                Fill(array4, b);
                Array.Copy(array, num7, array4, 0, num3);
                array3[0] = EndianBitConverter.ConvertTo16(array4, Endian.Little, 0);
                array3[1] = EndianBitConverter.ConvertTo16(array4, Endian.Little, 2);
                blowFish.EncryptBlock(array3, output);
                EndianBitConverter.ConvertFrom16(output[0], Endian.Little, array2, num7);
                EndianBitConverter.ConvertFrom16(output[1], Endian.Little, array2, 2 + num7);
            }
            else
            {
                // For aligned input, the pad byte is stored unencrypted as the single extra byte.
                array2[num5 - 1] = b;
            }
        }

        return array2;
    }

    /// <summary>
    /// Full blocks are decrypted and any 1 to 3 remaining bytes are copied unchanged. For
    /// EncryptMessage output, that remainder is only ever the single appended pad byte.
    /// </summary>
    public static byte[] DecryptMessage(byte[] array, byte[] arrayKey)
    {
        ushort[] key = BuildKey(arrayKey);
        int num = array.Length;
        int num2 = num / 4;
        int num3 = num % 4;
        byte[] array2 = new byte[num];
        using (Word16BlockCipher blowFish = new Word16BlockCipher(key))
        {
            ushort[] array3 = new ushort[2];
            ushort[] output = new ushort[2];
            byte[] array4 = new byte[4];
            for (int i = 0; i < num2; i++)
            {
                array3[0] = EndianBitConverter.ConvertTo16(array, Endian.Little, i * 4);
                array3[1] = EndianBitConverter.ConvertTo16(array, Endian.Little, 2 + (i * 4));
                blowFish.DecryptBlock(array3, output);
                EndianBitConverter.ConvertFrom16(output[0], Endian.Little, array2, i * 4);
                EndianBitConverter.ConvertFrom16(output[1], Endian.Little, array2, 2 + (i * 4));
            }

            if (num3 != 0)
            {
                Array.Copy(array, num - num3, array2, num - num3, num3);
            }

            // Strips the trailing run of bytes equal to the last byte. For example, a 4-byte
            // plaintext ending in 0x10 gets pad 0xEF at index 4; the scan removes index 4 and
            // stops at the 0x10, leaving 4 bytes.
            int num4 = num - 1;
            for (byte b = array2[num4]; array2[num4] == b; num4--)
            {
            }

            int size = num4 + 1;
            Array.Resize(ref array2, size);
        }

        return array2;
    }

    /// <summary>
    /// Reads the first 8 bytes of the key as four little-endian words. keyPadding is appended so
    /// that keys shorter than 8 bytes still have bytes to read, and key bytes past the eighth are
    /// ignored.
    /// </summary>
    private static ushort[] BuildKey(byte[] arrayKey)
    {
        byte[] sourceArray = new byte[arrayKey.Length + keyPadding.Length];
        arrayKey.CopyTo(sourceArray, 0);
        keyPadding.CopyTo(sourceArray, arrayKey.Length);
        ushort[] array = new ushort[4];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = EndianBitConverter.ConvertTo16(sourceArray, Endian.Little, 2 * i);
        }

        return array;
    }

    private static void Fill(byte[] array, byte value)
    {
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }
    }
}

/// <summary>
/// Each output byte is the input byte XORed with the previous output byte, starting from 55. For
/// example, 0x01, 0x02 encode to 0x36, 0x34.
/// </summary>
internal static class ChainXorCodec
{
    private const byte Seed = 55;

    public static byte[] ChainEncode(byte[] arrayToEncode)
    {
        byte b = 55;
        byte[] array = new byte[arrayToEncode.Length];
        for (int i = 0; i < arrayToEncode.Length; i++)
        {
            array[i] = (byte)(arrayToEncode[i] ^ b);
            b = array[i];
        }

        return array;
    }

    /// <summary>
    /// Decoding XORs each byte with the previous encoded byte, which is why b2 is saved before the
    /// output is written. For example, 0x36, 0x34 decode to 0x01, 0x02.
    /// </summary>
    public static byte[] ChainDecode(byte[] arrayToDecode)
    {
        byte b = 55;
        byte[] array = new byte[arrayToDecode.Length];
        for (int i = 0; i < arrayToDecode.Length; i++)
        {
            byte b2 = arrayToDecode[i];
            array[i] = (byte)(arrayToDecode[i] ^ b);
            b = b2;
        }

        return array;
    }
}

/// <summary>
/// XOR keystream generator: each 64-byte keystream block comes from hashing a block laid out from
/// constants, key, nonce and a block counter. Applying it twice with the same arguments restores
/// the buffer.
/// </summary>
internal static class KeystreamCipher
{
    private static readonly byte[] defaultKey = new byte[32];

    /// <summary>
    /// Scratch words for Hash, shared by all callers and overwritten on every call.
    /// </summary>
    private static uint[] originalWords = new uint[16];

    private static uint[] workingWords = new uint[16];

    private static readonly byte[,] sigma =
    {
        {
            104, 123, 115,
            100
        },
        {
            113, 103, 35, 52
        },
        {
            57, 48, 101,
            124
        },
        {
            119, 104, 35, 110
        }
    };

    private static readonly byte[,] tau =
    {
        {
            106, 125,
            117, 102
        },
        {
            115, 105, 37, 56
        },
        {
            55, 50, 103,
            126
        },
        {
            121, 106, 37, 112
        }
    };

    /// <summary>
    /// position is the keystream byte offset at which buffer[offset] starts, so a stream can be
    /// processed in pieces by passing the running total.
    /// </summary>
    public static void ApplyKeystream(byte[] buffer, int offset, int count, byte[] key, byte[] nonce, int position)
    {
        if (count == 0)
        {
            return;
        }

        byte[] array = new byte[16];
        byte[] array2 = new byte[32];
        Array.Copy(defaultKey, 0, array, 0, array.Length);
        Array.Copy(defaultKey, 0, array2, 0, array2.Length);
        // Keys longer than 32 bytes are cut to 32. Keys of up to 16 bytes select the 16-byte
        // layout and keys of 17 to 32 bytes the 32-byte layout; unfilled bytes keep defaultKey's
        // values.
        int num = key.Length;
        if (num > 32)
        {
            num = 32;
        }

        if (num <= 16)
        {
            Array.Copy(key, array, num);
            num = 16;
        }
        else
        {
            Array.Copy(key, array2, num);
            num = 32;
        }

        byte[] array3 = new byte[64];
        // Block counter and offset within that block; for example, position 130 starts at block 2,
        // byte 2.
        uint num2 = (uint)(position / array3.Length);
        uint num3 = (uint)(position % array3.Length);
        // The 16-byte iv holds the first 8 nonce bytes, the little-endian counter in bytes 8 to
        // 11, and zeros in bytes 12 to 15. nonce needs at least 8 bytes.
        byte[] array4 = new byte[16];
        Array.Copy(nonce, array4, 8);
        EndianBitConverter.ConvertFrom32(num2, Endian.Little, array4, 8);
        if (num == 16)
        {
            ExpandKey16(array, array4, array3);
        }
        else
        {
            ExpandKey32(array2, array4, array3);
        }

        for (int i = 0; i < count; i++)
        {
            // After every 64 bytes the counter is advanced and the next keystream block is
            // generated in place.
            if (num3 == 64)
            {
                num2++;
                EndianBitConverter.ConvertFrom32(num2, Endian.Little, array4, 8);
                if (num == 16)
                {
                    ExpandKey16(array, array4, array3);
                }
                else
                {
                    ExpandKey32(array2, array4, array3);
                }

                num3 = 0u;
            }

            buffer[offset + i] ^= array3[num3];
            num3++;
        }
    }

    /// <summary>
    /// Each step adds two words, rotates the sum left by 7, 9, 13 or 18, and XORs the result into
    /// the next word.
    /// </summary>
    private static void QuarterRound(ref uint y0, ref uint y1, ref uint y2, ref uint y3)
    {
        y1 ^= ByteUtilities.RotateLeft(y0 + y3, 7);
        y2 ^= ByteUtilities.RotateLeft(y1 + y0, 9);
        y3 ^= ByteUtilities.RotateLeft(y2 + y1, 13);
        y0 ^= ByteUtilities.RotateLeft(y3 + y2, 18);
    }

    /// <summary>
    /// Mixes each row of the 4x4 word grid, each starting at that row's diagonal element.
    /// </summary>
    private static void RowRound(uint[] y)
    {
        QuarterRound(ref y[0], ref y[1], ref y[2], ref y[3]);
        QuarterRound(ref y[5], ref y[6], ref y[7], ref y[4]);
        QuarterRound(ref y[10], ref y[11], ref y[8], ref y[9]);
        QuarterRound(ref y[15], ref y[12], ref y[13], ref y[14]);
    }

    /// <summary>
    /// Mixes each column of the grid in the same way, each starting at that column's diagonal
    /// element.
    /// </summary>
    private static void ColumnRound(uint[] y)
    {
        QuarterRound(ref y[0], ref y[4], ref y[8], ref y[12]);
        QuarterRound(ref y[5], ref y[9], ref y[13], ref y[1]);
        QuarterRound(ref y[10], ref y[14], ref y[2], ref y[6]);
        QuarterRound(ref y[15], ref y[3], ref y[7], ref y[11]);
    }

    /// <summary>
    /// Hash runs ten double rounds, making twenty rounds in total.
    /// </summary>
    private static void DoubleRound(uint[] y)
    {
        ColumnRound(y);
        RowRound(y);
    }

    /// <summary>
    /// Hashes the 64 bytes in place. It reads 16 little-endian words, runs ten double rounds, adds
    /// the original words back and writes the result over input.
    /// </summary>
    private static void Hash(byte[] input)
    {
        for (int i = 0; i < 16; i++)
        {
            workingWords[i] = EndianBitConverter.ConvertTo32(input, Endian.Little, 4 * i);
            originalWords[i] = workingWords[i];
        }

        for (int j = 0; j < 10; j++)
        {
            DoubleRound(workingWords);
        }

        for (int k = 0; k < 16; k++)
        {
            workingWords[k] += originalWords[k];
            EndianBitConverter.ConvertFrom32(workingWords[k], Endian.Little, input, 4 * k);
        }
    }

    /// <summary>
    /// Layout for 16-byte keys: constants at bytes 0, 20, 40 and 60, the key at 4..19 and again at
    /// 44..59, and the iv at 24..39. The hashed result is the keystream block.
    /// </summary>
    private static void ExpandKey16(byte[] key, byte[] iv, byte[] keyStream)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                keyStream[i * 20 + j] = (byte)(sigma[i, j] - 3);
            }
        }

        for (int k = 0; k < 16; k++)
        {
            keyStream[4 + k] = key[k];
            keyStream[44 + k] = key[k];
            keyStream[24 + k] = iv[k];
        }

        Hash(keyStream);
    }

    /// <summary>
    /// Layout for 32-byte keys: the same positions, but with the first key half at 4..19, the
    /// second half at 44..59, and constants taken from tau.
    /// </summary>
    private static void ExpandKey32(byte[] key, byte[] iv, byte[] keyStream)
    {
        for (int i = 0; i < 4; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                keyStream[i * 20 + j] = (byte)(tau[i, j] - 5);
            }
        }

        for (int k = 0; k < 16; k++)
        {
            keyStream[4 + k] = key[k];
            keyStream[44 + k] = key[k + 16];
            keyStream[24 + k] = iv[k];
        }

        Hash(keyStream);
    }
}

/// <summary>
/// Same construction as Word16BlockCipher on 32-bit words, with 27 rounds, rotations of 8 and 3,
/// and a 26-step key schedule.
/// </summary>
internal class Word32BlockCipher : IDisposable
{
    private const int RoundCount = 27;

    public const int KeyWordCount = 4;

    private bool disposed;

    private uint[] roundKeys = new uint[RoundCount];

    /// <summary>
    /// Reads block[0..3]; words 1 to 3 cycle through num3 % 3 as inputs to the schedule.
    /// </summary>
    public Word32BlockCipher(uint[] block)
    {
        uint num = block[0];
        uint[] array = new uint[KeyWordCount];
        for (uint num2 = 0u; num2 < 3; num2++)
        {
            array[num2] = block[1 + (int)num2];
        }

        roundKeys[0] = num;
        for (uint num3 = 0u; num3 < 26; num3++)
        {
            EncryptRound(ref array[num3 % 3u], ref num, num3);
            roundKeys[1 + num3] = num;
        }
    }

    public void EncryptWords(uint[] input, uint[] output)
    {
        output[0] = input[0];
        output[1] = input[1];
        uint num = 0u;
        for (int i = 0; i < RoundCount; i++)
        {
            EncryptRound(ref output[1], ref output[0], roundKeys[num]);
            num++;
        }
    }

    /// <summary>
    /// Uses round keys 26 down to 0, which inverts EncryptWords.
    /// </summary>
    public void DecryptWords(uint[] input, uint[] output)
    {
        output[0] = input[0];
        output[1] = input[1];
        uint num = 26u;
        for (int i = 0; i < RoundCount; i++)
        {
            DecryptRound(ref output[1], ref output[0], roundKeys[num]);
            num--;
        }
    }

    /// <summary>
    /// The arithmetic wraps at 32 bits in the default unchecked context.
    /// </summary>
    private void EncryptRound(ref uint r, ref uint l, uint key)
    {
        r = ByteUtilities.RotateRight(r, 8);
        r = r + l;
        r = r ^ key;
        l = ByteUtilities.RotateLeft(l, 3);
        l = l ^ r;
    }

    private void DecryptRound(ref uint r, ref uint l, uint key)
    {
        l = l ^ r;
        l = ByteUtilities.RotateRight(l, 3);
        r = r ^ key;
        r = r - l;
        r = ByteUtilities.RotateLeft(r, 8);
    }

    private static void Wipe(uint[] items)
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i] = uint.MaxValue;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            Wipe(roundKeys);
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }
}
