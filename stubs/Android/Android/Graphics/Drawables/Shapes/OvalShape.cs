// Stand-in of Android.Graphics.Drawables.Shapes.OvalShape.
namespace Android.Graphics.Drawables.Shapes
{
    public class OvalShape : Shape
    {
    }
}
