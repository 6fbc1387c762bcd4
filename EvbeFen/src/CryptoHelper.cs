using System;
using System.IO;

/// <summary>
/// Decompresses the embedded resource tables: an LZMA stream with its 5 property bytes and its
/// 8-byte little-endian unpacked length in front, as the LZMA SDK writes it.
/// </summary>
internal static class CryptoHelper
{
    public static void Decompress(Stream input, Stream output)
    {
        var properties = new byte[5];
        if (input.Read(properties, 0, 5) != 5)
            throw new EndOfStreamException();
        var length = new byte[8];
        if (input.Read(length, 0, 8) != 8)
            throw new EndOfStreamException();
        var decoder = new SevenZip.Compression.LZMA.Decoder();
        decoder.SetDecoderProperties(properties);
        decoder.Code(input, output, -1, BitConverter.ToInt64(length, 0), null);
    }
}
