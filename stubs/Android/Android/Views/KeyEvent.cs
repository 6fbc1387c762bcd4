// Stand-in of Android.Views.KeyEvent.
namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object
    {
    }
}
