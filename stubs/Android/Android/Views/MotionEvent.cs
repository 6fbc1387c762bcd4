// Stand-in of Android.Views.MotionEvent: a touch at a point.
namespace Android.Views
{
    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; }
        public float Y { get; }
        public float RawX => X;
        public float RawY => Y;
        public float GetX() => X;
        public float GetY() => Y;
    }
}
