// Stand-in of AndroidX.Fragment.App.Fragment: a part of an activity's screen; its FragmentManager makes its view and puts it in a container.
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public View View { get; internal set; }
        public string Tag { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnSaveInstanceState(Bundle outState) { }
    }
}
