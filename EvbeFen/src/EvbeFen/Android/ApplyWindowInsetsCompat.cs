using Android.Views;
using AndroidX.Core.View;

namespace EvbeFen.Android
{
    /// <summary>
    /// Callback of InsetsExtensions.SetWindowInsetsListener, run when insets are applied to the view.
    /// </summary>
    public delegate WindowInsetsCompat ApplyWindowInsetsCompat(View view, WindowInsetsCompat insets);
}
