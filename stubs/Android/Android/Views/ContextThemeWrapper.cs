// Stand-in of Android.Views.ContextThemeWrapper: a context with a theme.
using System;

namespace Android.Views
{
    public class ContextThemeWrapper : Android.Content.ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Android.Content.Context baseContext, int themeResId) : base(baseContext) { ThemeResId = themeResId; }
        protected ContextThemeWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ThemeResId { get; private set; }
        public virtual void SetTheme(int resid) => ThemeResId = resid;
        public override Android.Content.Res.Resources.Theme Theme
        {
            get { var theme = Resources.NewTheme(); theme.ApplyStyle(ThemeResId, true); return theme; }
        }
    }
}
