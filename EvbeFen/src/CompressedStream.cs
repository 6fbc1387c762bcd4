global using ByteStream = CompressedStream;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

/// <summary>
/// Read-only stream. It checks the payload header, then decrypts the rest of the source with
/// Rijndael in CBC mode and PKCS7 padding as it is read.
/// </summary>
internal class CompressedStream : Stream
{
    private IDisposable algorithm;

    private Stream inner;

    private const int IvSize = 16;

    private const uint HeaderMagic = 1280137285;
    private static readonly byte[] KeySeed;

    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => false;

    public override long Length => inner.Length;

    public override long Position
    {
        get
        {
            return inner.Position;
        }
        set
        {
            inner.Position = value;
        }
    }

    /// <summary>
    /// XOR swap of two key bytes. If first equals second, that byte becomes zero, so the two
    /// indices must differ.
    /// </summary>
    private static void SwapBytes(byte[] arr, int first, int second)
    {
        arr[first] = ((byte)((uint)arr[first] ^ (uint)arr[second]));
        arr[second] = ((byte)((uint)arr[first] ^ (uint)arr[second]));
        arr[first] = ((byte)((uint)arr[first] ^ (uint)arr[second]));
    }

    /// <summary>
    /// Reads one header's worth of bytes: 32, with the magic at 0, the flag at 4 and a 16-byte IV
    /// at 16. Throws unless the magic matches and the flag is zero.
    /// </summary>
    private void ReadHeader(Stream source, out byte[] iv)
    {
        int num = Marshal.SizeOf<PayloadHeader>();
        byte[] array = new byte[num];
        source.Read(array, 0, array.Length);
        IntPtr intPtr = Marshal.AllocHGlobal(num);
        Marshal.Copy(array, 0, intPtr, num);
        PayloadHeader header = Marshal.PtrToStructure<PayloadHeader>(intPtr);
        Marshal.FreeHGlobal(intPtr);
        if (!(header.Magic == HeaderMagic) || header.Flag != 0)
            throw new Exception("Bad header.");
        iv = header.Data;
    }

    public CompressedStream(Stream source)
    {
        // The header has to be consumed first so that decryption starts at the first byte after
        // it.
        ReadHeader(source, out var iv);
        // The key length comes from ArrayDeserializer and must not exceed KeySeed's length, or
        // Array.Copy throws.
        byte[] key = new byte[ArrayDeserializer.GetInt(0)];
        Array.Copy(KeySeed, key, key.Length);
        // Every byte goes through the same XOR/add/subtract chain. The byte casts wrap, so 250 +
        // 10 becomes 4.
        for (int i = 0; i < key.Length; i++)
        {
            key[i] = (byte)(key[i] ^ ArrayDeserializer.GetInt(2));
            key[i] = (byte)(key[i] + ArrayDeserializer.GetInt(3));
            key[i] = (byte)(key[i] ^ ArrayDeserializer.GetInt(4));
            key[i] = (byte)(key[i] - ArrayDeserializer.GetInt(5));
            key[i] = (byte)(key[i] ^ ArrayDeserializer.GetInt(6));
            key[i] = (byte)(key[i] + ArrayDeserializer.GetInt(7));
            key[i] = (byte)(key[i] ^ ArrayDeserializer.GetInt(8));
            key[i] = (byte)(key[i] - ArrayDeserializer.GetInt(9));
            key[i] = (byte)(key[i] ^ ArrayDeserializer.GetInt(10));
        }
        // These swaps run after the byte transform. Reordering them yields a different key.
        SwapBytes(key, ArrayDeserializer.GetInt(12), ArrayDeserializer.GetInt(13));
        SwapBytes(key, 1, ArrayDeserializer.GetInt(14));
        SwapBytes(key, ArrayDeserializer.GetInt(15), 2);
        SwapBytes(key, ArrayDeserializer.GetInt(17), ArrayDeserializer.GetInt(18));
        Type type = Type.GetType("System.Security.Cryptography.RijndaelManaged", true);
        object cipher = Activator.CreateInstance(type);
        type.GetProperty("Mode").SetValue(cipher, CipherMode.CBC);
        type.GetProperty("Key").SetValue(cipher, key);
        type.GetProperty("IV").SetValue(cipher, iv);
        type.GetProperty("Padding").SetValue(cipher, PaddingMode.PKCS7);
        algorithm = (IDisposable)cipher;
        Type type2 = Type.GetType("System.Security.Cryptography.CryptoStream", true);
        object value = type.GetMethod("CreateDecryptor", Type.EmptyTypes).Invoke(cipher, null);
        // Disposing this CryptoStream also closes source by default.
        inner = (Stream)Activator.CreateInstance(type2, source, value, CryptoStreamMode.Read);
    }

    /// <summary>
    /// The stream is disposed before the cipher that created its decryptor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            inner.Dispose();
            algorithm.Dispose();
        }
        base.Dispose(disposing);
    }

    public override void Flush()
    {
        inner.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return inner.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        inner.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return inner.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        inner.Write(buffer, offset, count);
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct PayloadHeader
    {
        [FieldOffset(0)]
        public uint Magic;

        [FieldOffset(4)]
        public byte Flag;

        [FieldOffset(16)]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IvSize)]
        public byte[] Data;
    }
}
