// Stand-in of Android.Widget.Orientation.
namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }
}
