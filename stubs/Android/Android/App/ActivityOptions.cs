// Stand-in of Android.App.ActivityOptions: how an activity starts (animations are not played).
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class ActivityOptions : Java.Lang.Object
    {
        public static ActivityOptions MakeCustomAnimation(Context context, int enterResId, int exitResId) => new ActivityOptions();
        public Bundle ToBundle() => new Bundle();
    }
}
