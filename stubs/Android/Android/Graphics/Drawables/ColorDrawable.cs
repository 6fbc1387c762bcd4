// Stand-in of Android.Graphics.Drawables.ColorDrawable.
namespace Android.Graphics.Drawables
{
    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}
