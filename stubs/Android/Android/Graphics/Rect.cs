// Stand-in of Android.Graphics.Rect.
namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public Rect(Rect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) / 2;
        public int CenterY() => (Top + Bottom) / 2;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
        public static bool Intersects(Rect a, Rect b) => a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;
        public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
    }
}
