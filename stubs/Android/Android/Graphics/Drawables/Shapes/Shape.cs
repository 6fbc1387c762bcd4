// Stand-in of Android.Graphics.Drawables.Shapes.Shape.
namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }
}
