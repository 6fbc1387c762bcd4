// Stand-in of Android.Views.ViewTreeObserver: there is no layout pass or scrolling, so its events do not fire.
using System;

namespace Android.Views
{
    public class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
        public event EventHandler ScrollChanged;
        public bool IsAlive => true;
    }
}
