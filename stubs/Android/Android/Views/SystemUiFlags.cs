// Stand-in of Android.Views.SystemUiFlags (the system UI visibility flags, Android's values).
namespace Android.Views
{
    [System.Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        ImmersiveSticky = 4096,
    }
}
