// Stand-in of Android.Graphics.Typeface.
namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object
    {
        Typeface(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
        public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
    }
}
