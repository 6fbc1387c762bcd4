/// <summary>
/// Runs a two-round Feistel network over 4-byte blocks, each read as two big-endian 16-bit halves.
/// The high 16 bits of the key feed RoundB and the low 16 bits feed RoundA.
/// </summary>
internal static class BlockCipher2 {
    public static byte[] Encrypt(byte[] data, uint key) {
        return Transform(data, key, true);
    }
    
    public static byte[] Decrypt(byte[] data, uint key) {
        return Transform(data, key, false);
    }
    
    /// <summary>
    /// Decryption applies the same rounds in reverse order. Encrypt turns (L, R) into (R ^ A(L1),
    /// L1), where L1 = L ^ B(R). On that pair, decrypt recovers R with A, swaps, then recovers L
    /// with B. Empty input gives an empty array.
    /// </summary>
    private static byte[] Transform(byte[] data, uint key, bool encrypt) {



        ushort keyHigh, keyLow;

        int offset;

        ushort left, right;



        if (data == null)

            throw new System.ArgumentNullException(ResourceText.GetString(33642));



        // Only whole 4-byte blocks are handled, so a trailing partial block is rejected rather
        // than padded.
        if (data.Length % 4 != 0)

            throw new System.ArgumentException(ResourceText.GetString(33633), ResourceText.GetString(33642));

            

        byte[] result = new byte[data.Length];

            

        keyHigh = (ushort)(key >> 16);

        keyLow = (ushort)(key & 0xFFFF);

            

        for (offset = 0; offset < data.Length; ) {



            left = EndianConverter.ReadUInt16(data, EvbeFen.Endian.Big, offset);

            right = EndianConverter.ReadUInt16(data, EvbeFen.Endian.Big, offset + 2);



            if (encrypt)

                RoundB(ref left, right, keyHigh);

            else

                RoundA(ref left, right, keyLow);



            Swap(ref left, ref right);



            if (encrypt)

                RoundA(ref left, right, keyLow);

            else

                RoundB(ref left, right, keyHigh);



            EndianConverter.WriteUInt16(left, EvbeFen.Endian.Big, result, offset);

            EndianConverter.WriteUInt16(right, EvbeFen.Endian.Big, result, offset + 2);



            offset += 4;

        }



        return result;

    }

        

    private static void RoundA(ref ushort value, ushort other, ushort subKey) {

        ushort mixed;

        ushort sum = (ushort)(subKey + other);



        // Casts to ushort make every sum wrap modulo 65536, including the subtraction of 1 when
        // the result is zero.
        mixed = (ushort)(sum + RotateLeft(sum, 1) - 1);

        value = (ushort)(value ^ (ushort)(RotateLeft(mixed, 4) ^ mixed));

    }



    private static void RoundB(ref ushort value, ushort other, ushort subKey) {

        ushort mixed;

        ushort sum = (ushort)(subKey + other);



        mixed = (ushort)(sum + RotateLeft(sum, 2) - 1);

        value = (ushort)(value ^ mixed);

    }



    private static ushort RotateLeft(ushort value, int count) {

        // The rotation is valid for counts 1 to 15. For example, RotateLeft(0x8001, 1) gives
        // 0x0003 once the cast drops bit 16.
        return (ushort)((value << count) | (value >> (16 - count)));

    }

        

    private static void Swap(ref ushort first, ref ushort second) {

        ushort temp = first;



        first = second;

        second = temp;

    }

}
