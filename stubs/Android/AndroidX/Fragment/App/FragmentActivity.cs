// Stand-in of AndroidX.Fragment.App.FragmentActivity: an activity; nothing more is called on it here.
using System;
using Android.Runtime;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
