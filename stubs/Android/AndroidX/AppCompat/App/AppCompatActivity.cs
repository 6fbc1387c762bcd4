// Stand-in of AndroidX.AppCompat.App.AppCompatActivity: an activity whose action bar is a toolbar of its own views.
using System;
using Android.Runtime;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            InvalidateOptionsMenu();
        }

        // The up button of the support action bar.
        public virtual bool OnSupportNavigateUp() => false;
    }
}
