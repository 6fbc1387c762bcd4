// Stand-in of Android.Graphics.Drawables.ShapeDrawable: holds its shape and paint.
namespace Android.Graphics.Drawables
{
    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape) { Shape = shape; }
        public Shapes.Shape Shape { get; set; }
        public Paint Paint { get; } = new Paint();
    }
}
