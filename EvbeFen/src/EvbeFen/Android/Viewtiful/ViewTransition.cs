/*
 * Base for animating one view's replacement by another inside a container, with completion and
 * cancel hooks.
 */
using System;
using Android.Views;

namespace EvbeFen.Android.Viewtiful
{
    public abstract class ViewTransition
    {
        public abstract void Start(ViewGroup container, View oldView, View newView, bool isPush, Action completion);
        public abstract void Cancel();
    }
}
