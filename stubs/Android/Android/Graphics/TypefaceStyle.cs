// Stand-in of Android.Graphics.TypefaceStyle.
namespace Android.Graphics
{
    [System.Flags]
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }
}
