// Stand-in of Android.Views.StatusBarVisibility (system UI flags).
namespace Android.Views
{
    [System.Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }
}
