// Stand-in of Android.Views.Animations.Dimension: how a pivot value of an animation is read.
namespace Android.Views.Animations
{
    public enum Dimension
    {
        Absolute = 0,
        RelativeToSelf = 1,
        RelativeToParent = 2,
    }
}
