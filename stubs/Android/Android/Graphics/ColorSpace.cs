// Stand-in of Android.Graphics.ColorSpace (the app imports it with `using static` and calls none of it).
namespace Android.Graphics
{
    public abstract class ColorSpace : Java.Lang.Object
    {
    }
}
