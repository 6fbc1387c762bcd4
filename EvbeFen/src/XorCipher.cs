/// <summary>
/// Chains a single-byte XOR: XorForward XORs each byte with the previous output byte, starting from
/// 55, and XorBackward undoes this by XORing with the previous input byte.
/// </summary>
internal static class XorCipher
{
    private const byte InitialKey = 55;

    public static byte[] XorForward(byte[] data)
    {
        var key = InitialKey;
        var output = new byte[data.Length];
        for (var index = 0; index < data.Length; index++)
        {
            output[index] = (byte) (data[index] ^ key);
            key = output[index];
        }

        return output;
    }

    public static byte[] XorBackward(byte[] data)
    {
        var key = InitialKey;
        var output = new byte[data.Length];
        for (var index = 0; index < data.Length; index++)
        {
            var current = data[index];
            output[index] = (byte) (data[index] ^ key);
            // The next key is the incoming byte, not the output. For example, [54,52] gives
            // 54^55=1, then 52^54=2.
            key = current;
        }

        return output;
    }
}
