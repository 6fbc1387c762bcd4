// Stand-in of Android.Graphics.Paint: holds the colour it is given.
namespace Android.Graphics
{
    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
    }
}
