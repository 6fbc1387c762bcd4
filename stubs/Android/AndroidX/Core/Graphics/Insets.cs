// Stand-in of AndroidX.Core.Graphics.Insets: four edge sizes in pixels.
namespace AndroidX.Core.Graphics
{
    public sealed class Insets : Java.Lang.Object
    {
        public static readonly Insets None = new Insets(0, 0, 0, 0);

        Insets(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public static Insets Of(int left, int top, int right, int bottom) => new Insets(left, top, right, bottom);

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}
