// Stand-in of Android.Widget.SeekBar: a change of Progress tells ProgressChanged (FromUser while the host drags it).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class SeekBar : AbsSeekBar
    {
        bool fromUser;
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        internal override void OnProgressRefresh(int value) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, value, fromUser));

        // Not in Android: a user's drag of the thumb to a value (the host's `type` command on a seek bar).
        public void DragTo(int value)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            fromUser = true;
            try { Progress = value; } finally { fromUser = false; }
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
            public SeekBar SeekBar { get; }
        }
    }
}
