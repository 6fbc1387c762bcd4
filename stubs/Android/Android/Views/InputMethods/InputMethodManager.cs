// Stand-in of Android.Views.InputMethods.InputMethodManager: there is no soft keyboard to show or hide.
namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public static explicit operator InputMethodManager(Android.Content.SystemService service) => service.Get(() => new InputMethodManager());
        public bool ShowSoftInput(View view, ShowFlags flags) => true;
    }
}
