// Stand-in of Android.Views.Animations.IInterpolator: the timing curve of an animation.
namespace Android.Views.Animations
{
    public interface IInterpolator : Android.Animation.ITimeInterpolator
    {
    }
}
