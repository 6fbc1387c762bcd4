// Stand-in of Android.Views.Animations.RotateAnimation: turns a view about a pivot (time is not simulated).
namespace Android.Views.Animations
{
    public class RotateAnimation : Animation
    {
        public RotateAnimation(float fromDegrees, float toDegrees, Dimension pivotXType, float pivotXValue, Dimension pivotYType, float pivotYValue) { }
    }
}
