// Stand-in of Android.Animation.ITimeInterpolator: maps the elapsed fraction of an animation to its progress.
using Android.Runtime;

namespace Android.Animation
{
    public interface ITimeInterpolator : IJavaObject
    {
        float GetInterpolation(float input);
    }
}
