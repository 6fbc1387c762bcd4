/*
 * Supplies numeric constants and typed arrays by unpacking byte streams.
 * StreamCrypto.DecryptStream turns a stream that starts with a small masked header into a
 * MemoryStream rewound to the start, optionally AES-decrypting and/or decompressing the body. The
 * first use of ResourceStore runs its static constructor, which unpacks a manifest resource
 * through that method and fills four lookup tables. GetInt, GetLong, GetFloat and GetDouble index
 * into those tables. DeserializeArray sends a caller-supplied byte array through the same
 * unpacking and then decodes one array from the result.
 */
global using ArrayDeserializer = EmbeddedResources;

using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

internal class EmbeddedResources {
    /// <summary>
    /// Each getter triggers the one-time load of Shared. A table whose stored count was zero or
    /// negative stays null, so indexing it throws NullReferenceException rather than
    /// IndexOutOfRangeException.
    /// </summary>
    public static int GetInt(int index) {
        return ResourceStore.Shared.IntValues[index];
    }
    public static long GetLong(int index) {
        return ResourceStore.Shared.LongValues[index];
    }
    public static float GetFloat(int index) {
        return ResourceStore.Shared.FloatValues[index];
    }
    public static double GetDouble(int index) {
        return ResourceStore.Shared.DoubleValues[index];
    }
    public static Array DeserializeArray(byte[] data) {
        // The using disposes the unpacked stream, so ReadArray must finish all its reads before it
        // returns.
        using (MemoryStream stream = StreamCrypto.DecryptStream(new MemoryStream(data))) {
            return ResourceStore.ReadArray(stream);
        }
    }
    /// <summary>
    /// Builds the manifest resource name by XORing each character of the literal with 127. The loop
    /// direction does not change the result.
    /// </summary>
    public static string GetResourceName() {
        char[] chars = "81\u0018\u001C3".ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--) {
            chars[i] = (char)(chars[i] ^ 127);
        }
        return new string(chars);
    }
    private delegate string StringProvider();
    private sealed class ResourceStore {
        private static readonly StringProvider resourceNameProvider;
        public static readonly ResourceStore Shared;
        internal int[] IntValues;
        internal long[] LongValues;
        internal float[] FloatValues;
        internal double[] DoubleValues;
        /// <summary>
        /// The provider is assigned before Shared because the private constructor calls it.
        /// </summary>
        static ResourceStore() {
            resourceNameProvider = new StringProvider(GetResourceName);
            Shared = new ResourceStore();
        }
        /// <summary>
        /// A failure while unpacking or loading makes the type initializer throw, and every later
        /// access to ResourceStore then throws TypeInitializationException.
        /// </summary>
        private ResourceStore() {
            MemoryStream stream = StreamCrypto.DecryptStream
			(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider
			()));
            Load(stream);
        }
        /// <summary>
        /// There are four sections in a fixed order: int, long, float and double. Each is an
        /// XOR-masked Int32 count followed by its values. Values are stored last to first, so a
        /// count of 3 fills indexes 2, 1 and 0 in that order.
        /// </summary>
        private void Load(Stream input) {
            var reader = new BinaryReader(input);
            int count = reader.ReadInt32() ^ 1496418758;
            if (count > 0) {
                IntValues = new int[count];
                while (--count >= 0) {
                    // Ints and longs are unmasked with XOR, while floats and doubles are read raw.
                    IntValues[count] = reader.ReadInt32() ^ 465617694;
                }
            }
            count = reader.ReadInt32() ^ 219725421;
            if (count > 0) {
                LongValues = new long[count];
                while (--count >= 0) {
                    LongValues[count] = reader.ReadInt64() ^ 1513686457L;
                }
            }
            count = reader.ReadInt32() ^ 2047197175;
            if (count > 0) {
                FloatValues = new float[count];
                while (--count >= 0) {
                    FloatValues[count] = reader.ReadSingle();
                }
            }
            count = reader.ReadInt32() ^ 183555960;
            if (count > 0) {
                DoubleValues = new double[count];
                while (--count >= 0) {
                    DoubleValues[count] = reader.ReadDouble();
                }
            }
        }
        /// <summary>
        /// Each record holds a type name, an XOR-masked Int32 element count, and a kind byte that
        /// selects the element encoding.
        /// </summary>
        internal static Array ReadArray(MemoryStream stream) {
            var reader = new BinaryReader(stream);
            string typeName = reader.ReadString();
            int count = reader.ReadInt32() ^ 1758821772;
            byte kind = reader.ReadByte();
            // The type is resolved with throwOnError true even for kinds 1 and 2, which do not use
            // it. An unknown name therefore throws before any element data is read.
            Type elementType = Type.GetType(typeName, true);
            if (kind == 1) {
                var bytes = new byte[count];
                reader.Read(bytes, 0, count);
                return bytes;
            }
            if (kind == 2) {
                return reader.ReadChars(count);
            }
            // Kinds 3 to 13 box each value and store it with SetValue, so the element type must
            // accept that boxed value. For example, kind 6 reads Int32 values and needs an Int32
            // array.
            Array result = Array.CreateInstance(elementType, count);
            ReadElements(kind, result, count, reader);
            return result;
        }
        private static void ReadElements(byte kind, Array array, int count, BinaryReader reader) {
            for (int index = 0; index < count; index++) {
                object value;
                switch (kind) {
                case 3:
                    value = reader.ReadBoolean();
                    break;
                case 4:
                    value = reader.ReadDouble();
                    break;
                case 5:
                    value = reader.ReadInt16();
                    break;
                case 6:
                    value = reader.ReadInt32();
                    break;
                case 7:
                    value = reader.ReadInt64();
                    break;
                case 8:
                    value = reader.ReadSByte();
                    break;
                case 9:
                    value = reader.ReadSingle();
                    break;
                case 10:
                    value = reader.ReadUInt16();
                    break;
                case 11:
                    value = reader.ReadUInt32();
                    break;
                case 12:
                    value = reader.ReadUInt64();
                    break;
                case 13:
                    value = reader.ReadDecimal();
                    break;
                default:
                    // With a count of 0 the loop never runs, so an unknown kind returns an empty
                    // array instead of throwing.
                    throw new InvalidOperationException();
                }
                array.SetValue(value, index);
            }
        }
    }
}
internal class StreamCrypto {
    /// <summary>
    /// The layout is the encrypted flag, the compressed flag, a UInt16 header length, the header
    /// bytes and a 4-byte mask. The body follows and is read from the stream's current position to
    /// its end.
    /// </summary>
    public static MemoryStream DecryptStream(Stream input) {
        var reader = new BinaryReader(input);
        var aes = Aes.Create();
        var encrypted = reader.ReadBoolean();
        var compress = reader.ReadBoolean();
        int numHeaders = reader.ReadUInt16();
        var headerBytes = new byte[numHeaders];
        reader.Read(headerBytes, 0, numHeaders);
        var headerKey = new byte[4];
        reader.Read(headerKey, 0, 4);
        for (int l = 0; l < numHeaders; l++) {
            // Header byte l is XORed with mask byte l % 4; for example, byte 5 uses mask byte 1.
            headerBytes[l] = (byte)(headerBytes[l] ^ headerKey[l % 4]);
        }
        var bytes = new BinaryReader(new MemoryStream(headerBytes, false));
        // The header's leading string and flag are read only to move past them.
        bytes.ReadString();
        bytes.ReadBoolean();
        int ivLen = bytes.ReadByte();
        var iv = new byte[ivLen];
        bytes.Read(iv, 0, ivLen);
        // The IV and key are set even when the body is not encrypted. The Aes setters throw for
        // unsupported lengths, such as a key that is not 16, 24 or 32 bytes.
        aes.IV = iv;
        int keyLen = bytes.ReadByte();
        var key = new byte[keyLen];
        bytes.Read(key, 0, keyLen);
        aes.Key = key;
        var output = new MemoryStream();
        if (encrypted) {
            using (var cryptoStream = new CryptoStream(
                input,
                aes.CreateDecryptor(),
                CryptoStreamMode.Read))
            {
                // When both flags are set, the body is decrypted first and then decompressed.
                if (compress) {
                    CryptoHelper.Decompress(cryptoStream, output);
                }
                else {
                    CopyStream(cryptoStream, output);
                }
            }
        }
        else if (compress) {
            CryptoHelper.Decompress(input, output);
        }
        else {
            CopyStream(input, output);
        }
        // Rewound so that callers read from the start.
        output.Position = 0;
        return output;
    }
    private static void CopyStream(Stream source, Stream destination) {
        var bytes = new byte[4096];
        int read;
        // Copies in 4096-byte chunks until Read returns 0.
        while ((read = source.Read(bytes, 0, bytes.Length)) > 0) {
            destination.Write(bytes, 0, read);
        }
    }
}
