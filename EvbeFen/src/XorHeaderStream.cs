/*
 * Wraps another stream so that everything after a 24-byte header passes through a keystream cipher
 * on its way in and out. The header's first 16 bytes carry ASCII text holding the key index, and
 * its last 8 bytes hold a random IV. The constructor writes the header when encrypting and parses
 * it when decrypting, seeking the inner stream to 0 either way. Positions, lengths and seeks are
 * shifted by 24 so callers see only the payload. Read and Write pass the payload offset to the
 * cipher so any position can be processed, and Reencrypt rewrites the whole payload under a fresh
 * IV.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Stream for encrypting / decrypting data behind a 24 byte header that holds a key index and a 64 bits IV.
/// </summary>
class XorHeaderStream : Stream
{
    private const int HeaderSize = 24;
    private readonly Stream innerStream;
    private readonly int keyIndex;
    private byte[] iv;
    private readonly bool leaveOpen;
    /// <summary>
    /// The entry chosen by keyIndex supplies the key, as its ASCII bytes. An index outside 0 to 3
    /// throws IndexOutOfRangeException at the first Read, Write or Reencrypt.
    /// </summary>
    private readonly string[] keys = new string[] { StringTable.GetString(28721), StringTable.GetString(28751), StringTable.GetString(28803), StringTable.GetString(28878) };

    #region Constructor / Destructor

    /// <summary>
    /// After a full header write or read, the inner stream sits just past the header, which is
    /// payload position 0.
    /// </summary>
    private XorHeaderStream(Stream stream, bool encrypt, int keyIndex, bool leaveOpen)
    {
        innerStream = stream;
        this.leaveOpen = leaveOpen;

        if (encrypt)
        {
            this.keyIndex = keyIndex;
            iv = CreateIv();
            WriteHeader(this.keyIndex, iv);
        }
        else
            ReadHeader(out this.keyIndex, out iv);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!leaveOpen)
                innerStream.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion

    #region Cipher Stream Setup

    public static XorHeaderStream Encrypt(Stream stream, int keyIndex)
    {
        return XorHeaderStream.Encrypt(stream, keyIndex, false);
    }

    public static XorHeaderStream Encrypt(Stream stream, int keyIndex, bool leaveOpen)
    {
        return new XorHeaderStream(stream, true, keyIndex, leaveOpen);
    }

    public static XorHeaderStream Decrypt(Stream stream)
    {
        return XorHeaderStream.Decrypt(stream, false);
    }

    public static XorHeaderStream Decrypt(Stream stream, bool leaveOpen)
    {
        return new XorHeaderStream(stream, false, 0, leaveOpen); // Key index and IV will be read from stream
    }

    #endregion

    #region Stream override

    // Rest are just wrapper for the internal stream.
    public override bool CanRead => innerStream.CanRead;
    public override bool CanSeek => innerStream.CanSeek;
    public override bool CanWrite => innerStream.CanWrite;
    public override long Length => innerStream.Length - 24;

    /// <summary>
    /// An inner position of 124 reads as 100, and setting 10 moves the inner stream to 34.
    /// </summary>
    public override long Position
    {
        get => innerStream.Position - 24;
        set => innerStream.Position = 24 + value;
    }

    public override void Flush() => innerStream.Flush();
    public override void SetLength(long value) => innerStream.SetLength(24 + value);

    public override long Seek(long offset, SeekOrigin origin)
    {
        // Only Begin needs the offset shifted, because Current and End offsets are relative; the
        // result is shifted back in every case. For example, Seek(10, Begin) moves the inner
        // stream to 34 and returns 10.
        if (origin == SeekOrigin.Begin)
            return innerStream.Seek(24 + offset, SeekOrigin.Begin) - 24;
        return innerStream.Seek(offset, origin) - 24;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (count == 0) return 0;

        // The payload offset is captured before the read advances the stream, so the keystream
        // lines up with the bytes actually read.
        int inputOffset = (int) Position;
        int bytesRead = innerStream.Read(buffer, offset, count);
        if (bytesRead == 0) return 0;

        byte[] key = Encoding.ASCII.GetBytes(keys[keyIndex]);
        // Decrypts in place in the caller's buffer, covering only the bytesRead bytes that
        // arrived.
        KeystreamCipher.ApplyKeystream(buffer, offset, bytesRead, key, this.iv, inputOffset);

        return bytesRead;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (count == 0) return;

        int inputOffset = (int) Position;
        byte[] data;
        byte[] key;

        // The cipher runs on a copy so the caller's buffer stays plaintext. After the copy is
        // written, it is overwritten with 255.
        data = new byte[count];
        Array.Copy(buffer, offset, data, 0, count);
        key = Encoding.ASCII.GetBytes(keys[keyIndex]);

        KeystreamCipher.ApplyKeystream(data, 0, count, key, this.iv, inputOffset);

        this.innerStream.Write(data, 0, count);

        Wipe(data);
    }

    #endregion
    #region More Decrypt Method

    /// <summary>
    /// Decrypts and re-encrypts the payload in 1024-byte chunks at the same offsets, then stores
    /// the new IV in the header.
    /// </summary>
    public void Reencrypt()
    {
        byte[] oldIv = null;
        byte[] newIv = null;
        long position;
        int length;
        byte[] buffer;
        int numBytesLeft = 0, numBytesToRead;

        byte[] key = Encoding.ASCII.GetBytes(keys[keyIndex]);

        oldIv = this.iv;
        newIv = CreateIv();
        position = Position;
        length = (int)Length;
        buffer = new byte[1024];

        // A payload of 2500 bytes is handled as chunks of 1024, 1024 and 452 at offsets 0, 1024
        // and 2048.
        while (numBytesLeft < length)
        {
            numBytesToRead = Math.Min(length - numBytesLeft, buffer.Length);
            Seek(numBytesLeft, SeekOrigin.Begin);
            innerStream.Read(buffer, 0, numBytesToRead);
            // Applying the old IV's keystream restores plaintext, since Read and Write use this
            // same call for both directions. The second call then encrypts under the new IV at the
            // same offset.
            KeystreamCipher.ApplyKeystream(buffer, 0, numBytesToRead, key, oldIv, numBytesLeft);
            KeystreamCipher.ApplyKeystream(buffer, 0, numBytesToRead, key, newIv, numBytesLeft);
            Seek(numBytesLeft, SeekOrigin.Begin);
            innerStream.Write(buffer, 0, numBytesToRead);

            numBytesLeft += numBytesToRead;
        }

        // The IV field and header change only after every chunk is rewritten, and the caller's
        // position is restored last.
        this.iv = newIv;
        WriteHeader(keyIndex, this.iv);
        Position = position;
    }
    #endregion

    #region Internal Methods

    private void WriteHeader(int index, byte[] headerIv)
    {
        byte[] header = new byte[HeaderSize];

        // ReadHeader parses characters 7 through 14 as eight hex digits, so the formatted text
        // must place the index there; for example, "0000001A" parses to 26.
        string text = string.Format(StringTable.GetString(28909), index);
        byte[] textBytes = Encoding.ASCII.GetBytes(text);
        textBytes.CopyTo(header, 0);
        headerIv.CopyTo(header, 16);
        innerStream.Seek(0, SeekOrigin.Begin);
        innerStream.Write(header, 0, header.Length);
    }

    private void ReadHeader(out int index, out byte[] headerIv)
    {
        byte[] header = new byte[HeaderSize];
        innerStream.Seek(0, SeekOrigin.Begin);
        innerStream.Read(header, 0, header.Length);
        string text = Encoding.ASCII.GetString(header, 0, 16);

        // The 16-character text must start and end with fixed markers, or an IOException is
        // thrown.
        if (!text.StartsWith(StringTable.GetString(30485), StringComparison.Ordinal) || !text.EndsWith(StringTable.GetString(30467), StringComparison.Ordinal))
            throw new IOException(StringTable.GetString(30465));

        string s1 = text.Substring(7, 8);
        if (!int.TryParse(s1, NumberStyles.HexNumber, null, out index))
            throw new IOException(StringTable.GetString(30465));

        // Header bytes 16 to 23 are the IV.
        headerIv = new byte[8];
        Array.Copy(header, 16, headerIv, 0, headerIv.Length);
    }

    /// <summary>
    /// Produces eight bytes from a cryptographic random generator; a new IV is made for each
    /// encryption and each reencryption.
    /// </summary>
    private static byte[] CreateIv()
    {
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            byte[] bytes = new byte[8];
            random.GetBytes(bytes);

            return bytes;
        }
    }

    /// <summary>
    /// Fills every byte with 255 so the plaintext copy made in Write does not remain in the array.
    /// </summary>
    private static void Wipe(byte[] data)
    {
        int counter = 0;
        while (counter < data.Length)
        {
            data[counter] = 255;
            counter++;
        }
    }

    #endregion
}
