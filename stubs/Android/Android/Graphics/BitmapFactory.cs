// Stand-in of Android.Graphics.BitmapFactory: decodes pictures with SkiaSharp; null when the data is no picture.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0) return null;
            var pixels = SKBitmap.Decode(new System.ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null) return null;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return DecodeByteArray(copy.GetBuffer(), 0, (int)copy.Length);
        }
    }
}
