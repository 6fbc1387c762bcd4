// Stand-in of Android.Graphics.Bitmap: a picture held as a SkiaSharp bitmap.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }
        internal SKBitmap Pixels { get; }
        public int Width => Pixels.Width;
        public int Height => Pixels.Height;
        public int ByteCount => Pixels.ByteCount;

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var image = SKImage.FromBitmap(Pixels);
            using var data = image.Encode(format.Format, quality);
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            internal SKEncodedImageFormat Format { get; }
            public static readonly CompressFormat Png = new CompressFormat(SKEncodedImageFormat.Png);
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static readonly CompressFormat Webp = new CompressFormat(SKEncodedImageFormat.Webp);
        }
    }
}
