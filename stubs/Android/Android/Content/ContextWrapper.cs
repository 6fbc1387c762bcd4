// Stand-in of Android.Content.ContextWrapper.
using System;

namespace Android.Content
{
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public Context BaseContext { get; private set; }
    }
}
