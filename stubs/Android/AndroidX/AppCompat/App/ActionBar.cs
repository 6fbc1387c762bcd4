// Stand-in of AndroidX.AppCompat.App.ActionBar: the support action bar over a toolbar.
namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { Toolbar = toolbar; }

        internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

        public Android.Content.Context ThemedContext => Toolbar.Context;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Toolbar.IsNavigationShown = showHomeAsUp;
    }
}
