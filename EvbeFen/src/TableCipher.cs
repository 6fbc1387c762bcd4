/// <summary>
/// A reversible byte transform that pairs a fixed substitution table with a running additive key.
/// Encode adds the key to each byte and substitutes the result through Table; Decode looks each
/// byte up in InverseTable and subtracts the same key. Both update the key only from encoded bytes,
/// which keeps the two in step.
/// </summary>
internal static class TableCipher
{
    #region static members

    private static readonly byte[] Table;
    private static readonly byte[] InverseTable;

    static TableCipher()
    {
        Table = new byte[] { 69, 147, 202, 114, 132, 93, 17, 233, 120, 185, 159, 162, 101, 226, 139, 229, 201, 119, 205, 89, 247, 137, 1, 191, 2, 243, 104, 224, 220, 48, 196, 212, 
            245, 37, 204, 135, 35, 200, 238, 58, 18, 171, 112, 97, 0, 65, 211, 13, 192, 244, 34, 175, 209, 203, 176, 183, 21, 39, 143, 217, 9, 172, 92, 242, 241, 199, 42, 33, 
            86, 140, 6, 53, 8, 231, 195, 115, 73, 57, 207, 64, 67, 107, 198, 110, 234, 144, 109, 27, 180, 83, 210, 95, 182, 116, 22, 215, 43, 151, 90, 138, 88, 197, 51, 117, 
            252, 173, 59, 96, 206, 98, 145, 45, 12, 60, 218, 66, 38, 146, 131, 250, 24, 40, 50, 7, 74, 187, 84, 44, 184, 157, 76, 228, 164, 113, 94, 167, 237, 47, 55, 118, 52, 
            216, 193, 142, 68, 99, 100, 81, 246, 30, 194, 248, 105, 10, 223, 230, 249, 158, 78, 168, 255, 136, 154, 91, 15, 31, 63, 36, 227, 254, 155, 179, 165, 128, 134, 150, 
            29, 80, 222, 4, 166, 85, 61, 5, 156, 235, 141, 181, 239, 148, 108, 49, 160, 32, 20, 19, 79, 102, 240, 41, 70, 189, 214, 75, 219, 190, 54, 11, 133, 161, 178, 177, 
            25, 16, 253, 28, 129, 225, 14, 125, 169, 232, 71, 213, 26, 3, 87, 56, 188, 174, 152, 251, 170, 126, 106, 82, 111, 23, 163, 103, 122, 123, 221, 236, 46, 62, 127, 124, 
            72, 208, 153, 186, 121, 149, 77, 130 };

        // The inverse lookup is built once in the static constructor. Decode exactly undoes Encode
        // only if each value from 0 to 255 appears once in Table; otherwise a later index
        // overwrites an earlier one.
        InverseTable = new byte[256];

        for (int i = 0; i < 256; i++)
            InverseTable[Table[i]] = (byte)i;
    }



    /// <summary>
    /// Output length matches input. An empty array gives an empty result, and a null array throws
    /// at data.Length.
    /// </summary>
    public static byte[] Decode(byte[] data)
    {
        byte sum = 0;
        int counter = 0;
        byte previous = 0;

        byte[] result = new byte[data.Length];

        for (int index = 0; index < data.Length; index++)
        {
            byte current = data[index];

            // The byte cast wraps the subtraction modulo 256, which reverses the wrapped addition
            // in Encode.
            result[index] = (byte)(InverseTable[current] - sum);

            // counter grows by 359 per byte, and its high bits pick a Table entry. After the first
            // three bytes counter is 359, 718 and 1077, giving indices 1, 2 and 4. The byte cast
            // wraps the index once counter passes 65535.
            counter += 359;
            sum += (byte)(current + previous + Table[(byte)(counter >> 8)]);
            previous = current;
        }

        return result;
    }

    public static byte[] Encode(byte[] data)
    {
        byte sum = 0;
        int counter = 0;
        byte previous = 0;

        byte[] result = new byte[data.Length];

        for (int index = 0; index < data.Length; index++)
        {
            // The key is added before substitution, so the same input byte encodes differently at
            // different positions.
            byte current = Table[(byte)(data[index] + sum)];

            result[index] = current;

            counter += 359;
            // The sum mixes in the encoded byte rather than the input, which lets Decode rebuild
            // the same sum from the encoded data alone.
            sum += (byte)(current + previous + Table[(byte)(counter >> 8)]);
            previous = current;
        }

        return result;
    }

    #endregion
}
