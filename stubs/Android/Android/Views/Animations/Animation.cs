// Stand-in of Android.Views.Animations.Animation: a view animation's settings (time is not simulated).
namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public int RepeatCount { get; set; }
        public IInterpolator Interpolator { get; set; }
    }
}
