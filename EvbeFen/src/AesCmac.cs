using System.Security.Cryptography;
using System.Linq;

/// <summary>
/// Shifts the whole array left one bit, carrying each byte's top bit into the byte before it; the
/// first byte's top bit is dropped.
/// </summary>
internal class AesCmac {
    private static byte[] ShiftLeft(byte[] input) {
        byte[] result = new byte[input.Length];
        byte carry = 0;
        for (int index = input.Length - 1; index >= 0; index--) {
            ushort shifted = (ushort)(input[index] << 1);
            result[index] = (byte)((shifted & 255) + carry);
            carry = (byte)((shifted & 65280) >> 8);
        }
        return result;
    }
    public static byte[] ComputeCmac(byte[] key, byte[] message) {
        Aes aes = Aes.Create();
        aes.Key = key;
        aes.IV = new byte[16];
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.None;
        byte[] encryptedZero = aes.CreateEncryptor().TransformFinalBlock(new byte[16], 0, 16);
        byte[] subkey1 = ShiftLeft(encryptedZero);
        // Subkey derivation per the AES-CMAC standard: 135 (0x87) is the reduction constant,
        // applied only when the shifted-out bit was set.
        if ((encryptedZero[0] & 128) == 128) {
            subkey1[15] ^= 135;
        }
        byte[] subkey2 = ShiftLeft(subkey1);
        if ((subkey1[0] & 128) == 128) {
            subkey2[15] ^= 135;
        }
        byte[] encrypted, mac;
        if (message.Length != 0 && message.Length % 16 == 0) {
            // Clone so the caller's array is not altered by the XOR.
            message = (byte[])message.Clone();
            for (int j = 0; j < subkey1.Length; j++) {
                message[message.Length - 16 + j] ^= subkey1[j];
            }
        } else {
            // An empty message also lands here and becomes one block: 128 then fifteen zeros.
            byte[] padding = new byte[16 - message.Length % 16];
            padding[0] = 128;
            message = message.Concat(padding).ToArray();
            for (int l = 0; l < subkey2.Length; l++) {
                message[message.Length - 16 + l] ^= subkey2[l];
            }
        }
        encrypted = aes.CreateEncryptor().TransformFinalBlock(message, 0, message.Length);
        mac = new byte[16];
        // With CBC and a zero IV, the last cipher block is the MAC.
        System.Array.Copy(encrypted, encrypted.Length - mac.Length, mac, 0, mac.Length);
        return mac;
    }
}
