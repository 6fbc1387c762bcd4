/*
 * Encrypts and decrypts 64-bit blocks held as two 32-bit words, using 27 round keys that the
 * constructor expands from a four-word key. Encryption and decryption both read those round keys,
 * and Dispose overwrites them.
 */
using System;

class KeySchedule : IDisposable
{
    private const int RoundCount = 27;
    public const int KeyWordCount = 4;
    private bool disposed;
    private UInt32[] roundKeys = new UInt32[KeySchedule.RoundCount];

    public KeySchedule(UInt32[] key)
    {
        // The key must have at least four words, and key[0] becomes round key 0 unchanged.
        var a = key[0];
        UInt32[] b = new UInt32[4];
        for (UInt32 i = 0; i < 3; i++)
        {
            b[i] = key[checked(1 + (int)i)];
        }

        roundKeys[0] = a;
        // Each step runs the encryption round with the loop counter as its round key. The output
        // word a takes in b[i % 3], cycling through b[0], b[1] and b[2], and each new a is stored,
        // so 26 steps fill round keys 1 to 26.
        for (UInt32 i = 0; i < 26; i++)
        {
            EncryptRound(ref b[(int)(i % 3)], ref a, i);
            roundKeys[checked(1 + (int)i)] = a;
        }
    }

    public void EncryptBlock(UInt32[] input, UInt32[] output)
    {
        // Both words are copied before the in-place rounds, so input and output may be the same
        // array. Word 1 acts as the round's x and word 0 as its y.
        output[0] = input[0];
        output[1] = input[1];
        for (int i = 0; i < RoundCount; i++)
        {
            EncryptRound(ref output[1], ref output[0], roundKeys[i]);
        }
    }

    public void DecryptBlock(UInt32[] input, UInt32[] output)
    {
        output[0] = input[0];
        output[1] = input[1];
        // Round keys are applied in reverse, from 26 down to 0.
        for (int i = RoundCount - 1; i >= 0; i--)
        {
            DecryptRound(ref output[1], ref output[0], roundKeys[i]);
        }
    }

    private void EncryptRound(ref uint x, ref uint y, uint k)
    {
        unchecked
        {
            x = ByteUtils.RotateRight32(x, 8);
            x = x + y;
            x = x ^ k;
            y = ByteUtils.RotateLeft32(y, 3);
            y = y ^ x;
        }
    }

    private void DecryptRound(ref uint x, ref uint y, uint k)
    {
        unchecked
        {
            // Undoes EncryptRound step by step in reverse order. Since y ^= x came last, x is
            // still known, so y is recovered first.
            y = y ^ x;
            y = ByteUtils.RotateRight32(y, 3);
            x = x ^ k;
            x = x - y;
            x = ByteUtils.RotateLeft32(x, 8);
        }
    }

    private static void Wipe(UInt32[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = UInt32.MaxValue;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing after the first.
        if (!disposed)
        {
            Wipe(roundKeys);
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
}
