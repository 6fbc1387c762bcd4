// Stand-in of Android.Views.GestureDetector: a touch down then up is a confirmed single tap.
using System;
using Android.Content;

namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener) { this.listener = listener; }

        public event EventHandler<SingleTapConfirmedEventArgs> SingleTapConfirmed;

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down) { down = e; return listener?.OnDown(e) ?? false; }
            if (e.Action != MotionEventActions.Up || down == null) return false;
            down = null;
            bool handled = listener?.OnSingleTapUp(e) ?? false;
            var args = new SingleTapConfirmedEventArgs(true, e);
            if (SingleTapConfirmed != null) { SingleTapConfirmed(this, args); return args.Handled; }
            return handled;
        }

        public interface IOnGestureListener : Android.Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }

        public class SingleTapConfirmedEventArgs : EventArgs
        {
            public SingleTapConfirmedEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }
}
