// Stand-in of Android.Views.Animations.LinearInterpolator: a constant rate of change.
namespace Android.Views.Animations
{
    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => input;
    }
}
