using Android.Views;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using EvbeFen.Android;

/// <summary>
/// Extends the functionality of views
/// </summary>
static class InsetsExtensions
{
    /// <summary>
    /// Attaches a callback <paramref name="applyWindowInsetsCompat" />
    /// that will be called when <c>onApplyWindowInsets()</c> is invoked on view
    /// </summary>
    public static void SetWindowInsetsListener(this View view, ApplyWindowInsetsCompat applyWindowInsetsCompat)
    {
        // ApplyWindowInsetsCompat will simply wrap ApplyWindowInsetsListener here
        view.SetOnApplyWindowInsetsListener(new InsetsExtensions.InsetsListenerAdapter(applyWindowInsetsCompat));
    }

    /// <summary>
    /// <para>
    /// Convenient <c>worker</c> method to resize views based on inset sizes
    /// </para>
    /// <para>
    /// The purpose of all <c>SetInsetsPadding</c>-methods is to resize the view
    /// so that nothing but non-System UI is displayed.
    /// </para>
    /// </summary>
    public static void SetInsetsPadding(this View view, ViewFlags sides)
    {
        // you probably almost always want to inset the system bars, and in some apps also the displayare cutouts.
        // So that's what we do by default, unless specified otherwise.
        int type = WindowInsetsCompat.Type.SystemBars() | WindowInsetsCompat.Type.DisplayCutout();

        view.SetInsetsPaddingForTypes(sides, type);
    }

    /// <summary>
    /// Convenient <c>worker</c> method to resize views based on inset sizes
    /// </summary>
    public static void SetInsetsPaddingForTypes(this View view, ViewFlags sides, int insetsType)
    {
        // This replaces any listener already set on the view, so calling it again keeps only the
        // latest sides and types.
        view.SetWindowInsetsListener(new ApplyWindowInsetsCompat((View insetsView, WindowInsetsCompat windowInsets) =>
        {
            // The insets are the combined size of all requested types on each edge, for example
            // the status bar height at the top.
            Insets insets = windowInsets.GetInsets(insetsType);
            // Sides that are not selected get zero padding, which overwrites any padding the view
            // already had on those sides.
            int top = ((!sides.HasFlag(ViewFlags.Top)) ? 0 : insets.Top);
            int bottom = ((!sides.HasFlag(ViewFlags.Bottom)) ? 0 : insets.Bottom);
            int left = ((!sides.HasFlag(ViewFlags.Left)) ? 0 : insets.Left);
            int right = ((!sides.HasFlag(ViewFlags.Selectable)) ? 0 : insets.Right);
            view.SetPadding(left, top, right, bottom);
            return WindowInsetsCompat.Consumed;
        }));
    }

    /// <summary>
    /// Custom <c>View.IOnApplyWindowInsetsListener</c>
    /// to bypass generic constraint forcing <c>AndroidX</c>
    /// </summary>
    private sealed class InsetsListenerAdapter : Java.Lang.Object, View.IOnApplyWindowInsetsListener, Android.Runtime.IJavaObject, System.IDisposable, Java.Interop.IJavaPeerable
    {
        /// <summary>
        /// This holds the delegate for as long as the listener stays attached to the view.
        /// </summary>
        private ApplyWindowInsetsCompat callback;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="callback"><c>CB(View, WindowInsetsCompat): WindowInsetsCompat</c></param>
        public InsetsListenerAdapter(ApplyWindowInsetsCompat callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public WindowInsets OnApplyWindowInsets(View view, WindowInsets insets)
        {
            // The platform insets are wrapped in the compat type for the callback and converted
            // back for the platform call.
            WindowInsetsCompat windowInsets = WindowInsetsCompat.ToWindowInsetsCompat(insets);
            WindowInsetsCompat result = callback(view, windowInsets);
            // The insets returned by the callback are passed on, so they control dispatch to
            // children.
            return result.ToWindowInsets();
        }
    }
}
