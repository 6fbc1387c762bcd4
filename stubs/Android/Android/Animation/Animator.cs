// Stand-in of Android.Animation.Animator: an animation that, once started, ends on the next pass of the
// main loop (or at once when cancelled or ended), then raises AnimationEnd.
using System;
using Android.OS;

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public event EventHandler AnimationEnd;

        public bool IsRunning { get; private set; }

        // Time is not simulated, so the timing curve changes nothing.
        public virtual void SetInterpolator(ITimeInterpolator value) { }

        public virtual void Start()
        {
            if (IsRunning) return;
            IsRunning = true;
            new Handler(Looper.MainLooper).Post(End);
        }

        public virtual void Cancel() => End();

        public virtual void End()
        {
            if (!IsRunning) return;
            IsRunning = false;
            ApplyEnd();
            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        // Sets the animated values to where the animation ends.
        internal abstract void ApplyEnd();
    }
}
