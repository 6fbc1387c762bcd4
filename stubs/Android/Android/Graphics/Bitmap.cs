// Stand-in of Android.Graphics.Bitmap: a picture's size and pixels.
namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }
}
