// Stand-in of the LZMA SDK's SevenZip.Compression.LZMA.Decoder: decodes a raw LZMA stream
// (properties given apart) by handing on to SharpCompress's LzmaStream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public class Decoder
    {
        private byte[] properties;

        public void SetDecoderProperties(byte[] properties)
        {
            if (properties == null || properties.Length < 5)
                throw new ArgumentException("LZMA properties need 5 bytes", nameof(properties));
            this.properties = (byte[])properties.Clone();
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            if (properties == null)
                throw new InvalidOperationException("SetDecoderProperties must be called first");
            var lzma = new LzmaStream(properties, inStream, inSize, outSize);
            byte[] buffer = new byte[81920];
            long written = 0;
            int read;
            while ((outSize < 0 || written < outSize)
                && (read = lzma.Read(buffer, 0, outSize < 0 ? buffer.Length : (int)Math.Min(buffer.Length, outSize - written))) > 0)
            {
                outStream.Write(buffer, 0, read);
                written += read;
                progress?.SetProgress(inStream.CanSeek ? inStream.Position : -1, written);
            }
            if (outSize >= 0 && written < outSize)
                throw new EndOfStreamException("LZMA data ended early");
        }
    }
}
