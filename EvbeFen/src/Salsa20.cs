/*
 * Applies a Salsa20-style stream cipher by XORing a keystream into a byte range, so running it
 * twice with the same key, nonce and position restores the input. XorKeystream pads or truncates
 * the key and builds each 64-byte block through Expand16 or Expand32, which lay out constants, key
 * and nonce-plus-counter and then call Hash. Hash runs twenty rounds over the static initialState
 * and workingState arrays, overwriting both on every call.
 */
using System;
using EvbeFen;

static class Salsa20
{
    static readonly byte[] DefaultKeyPad;
    static uint[] initialState, workingState;
    static readonly byte[,] Tau, Sigma;

    static Salsa20()
    {
        DefaultKeyPad = new byte[] { 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 48, 49, 50, 51, 52, 53 };
        initialState = new uint[16];
        Tau = new byte[,] { { 104, 123, 115, 100 }, { 113, 103, 35, 52 }, { 57, 48, 101, 124 }, { 119, 104, 35, 110 } };
        Sigma = new byte[,] { { 106, 125, 117, 102 }, { 115, 105, 37, 56 }, { 55, 50, 103, 126 }, { 121, 106, 37, 112 } };
        workingState = new uint[16];
    }

    public static void XorKeystream(byte[] buffer, int offset, int count, byte[] key, byte[] nonce, int position)
    {
        if (count == 0)
            return;
        // Both buffers start as copies of DefaultKeyPad, so a shorter key keeps pad bytes in its
        // tail; an empty key takes the 16-byte path entirely from the pad.
        byte[] key16 = new byte[16];
        byte[] key32 = new byte[32];
        Array.Copy(DefaultKeyPad, 0, key16, 0, key16.Length);
        Array.Copy(DefaultKeyPad, 0, key32, 0, key32.Length);
        int keyLength = key.Length;
        // Key bytes past 32 are ignored.
        if (keyLength > 32)
            keyLength = 32;
        if (keyLength <= 16)
        {
            Array.Copy(key, key16, keyLength);
            keyLength = 16;
        }
        else
        {
            Array.Copy(key, key32, keyLength);
            keyLength = 32;
        }

        byte[] block = new byte[64];
        // A byte position maps to a block counter and an offset within that block; position 130
        // gives counter 2 and offset 2.
        uint counter = (uint)(position / block.Length);
        uint blockOffset = (uint)(position % block.Length);
        byte[] input = new byte[16];
        // Only the first 8 nonce bytes are used, and bytes 12 to 15 of input stay zero, so the
        // counter occupies just the 32 bits at 8 to 11.
        Array.Copy(nonce, input, 8);
        EndianConverter.WriteUInt32Alt(counter, Endian.Little, input, 8);
        if (keyLength == 16)
            Expand16(key16, input, block);
        else
            Expand32(key32, input, block);

        for (int i = 0; i < count; i++)
        {
            // A fresh block is made only once all 64 bytes of the current one are used, which lets
            // a call start mid-block.
            if (blockOffset == 64u)
            {
                counter++;
                EndianConverter.WriteUInt32Alt(counter, Endian.Little, input, 8);
                if (keyLength == 16)
                    Expand16(key16, input, block);
                else
                    Expand32(key32, input, block);
                blockOffset = 0u;
            }
            buffer[offset + i] ^= block[(int)blockOffset];
            blockOffset++;
        }
    }

    private static void QuarterRound(ref uint y0, ref uint y1, ref uint y2, ref uint y3)
    {
        // Additions wrap modulo 2^32 before each rotation, and each step reads the word updated
        // just before it, so the order matters.
        y1 = y1 ^ ByteUtils.RotateLeft32(y0 + y3, 7);
        y2 = y2 ^ ByteUtils.RotateLeft32(y1 + y0, 9);
        y3 = y3 ^ ByteUtils.RotateLeft32(y2 + y1, 13);
        y0 = y0 ^ ByteUtils.RotateLeft32(y3 + y2, 18);
    }

    private static void RowRound(uint[] state)
    {
        QuarterRound(ref state[0], ref state[1], ref state[2], ref state[3]);
        // The argument order rotates within each row so that the diagonal word is updated last.
        QuarterRound(ref state[5], ref state[6], ref state[7], ref state[4]);
        QuarterRound(ref state[10], ref state[11], ref state[8], ref state[9]);
        QuarterRound(ref state[15], ref state[12], ref state[13], ref state[14]);
    }

    private static void ColumnRound(uint[] state)
    {
        QuarterRound(ref state[0], ref state[4], ref state[8], ref state[12]);
        QuarterRound(ref state[5], ref state[9], ref state[13], ref state[1]);
        QuarterRound(ref state[10], ref state[14], ref state[2], ref state[6]);
        QuarterRound(ref state[15], ref state[3], ref state[7], ref state[11]);
    }

    private static void DoubleRound(uint[] state)
    {
        ColumnRound(state);
        RowRound(state);
    }

    private static void Hash(byte[] block)
    {
        for (int i = 0; i < 16; i++)
        {
            workingState[i] = EndianConverter.ReadUInt32Alt(block, Endian.Little, 4 * i);
            initialState[i] = workingState[i];
        }
        // Ten double rounds give twenty rounds in total.
        for (int round = 0; round < 10; round++)
            DoubleRound(workingState);
        for (int i = 0; i < 16; i++)
        {
            // The initial words are added back after the rounds, with the sum wrapping on
            // overflow.
            workingState[i] = workingState[i] + initialState[i];
            EndianConverter.WriteUInt32Alt(workingState[i], Endian.Little, block, 4 * i);
        }
    }

    private static void Expand16(byte[] key, byte[] input, byte[] output)
    {
        // Constant words go at byte offsets 0, 20, 40 and 60 (row * 20), with each table byte
        // shifted down before it is stored.
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 4; col++)
                output[row * 20 + col] = (byte)(Tau[row, col] - 3);
        }
        for (int i = 0; i < 16; i++)
        {
            // A 16-byte key fills both key slots at 4 and 44, and the nonce and counter go in the
            // middle at offset 24.
            output[4 + i] = key[i];
            output[44 + i] = key[i];
            output[24 + i] = input[i];
        }
        Hash(output);
    }

    private static void Expand32(byte[] key, byte[] input, byte[] output)
    {
        for (int row = 0; row < 4; row++)
        {
            for (int col = 0; col < 4; col++)
                output[row * 20 + col] = (byte)(Sigma[row, col] - 5);
        }
        for (int i = 0; i < 16; i++)
        {
            output[4 + i] = key[i];
            // A 32-byte key puts its first half at offset 4 and its second half at offset 44.
            output[44 + i] = key[i + 16];
            output[24 + i] = input[i];
        }
        Hash(output);
    }
}
