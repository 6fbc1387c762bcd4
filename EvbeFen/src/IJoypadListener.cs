/*
 * Receives show, hide, layout and measure notifications from a DashboardJoypadView, the latter two
 * with a bounds Rect; the global alias lets every project file call it IDashboardHost too.
 */
global using IDashboardHost = IJoypadListener;

internal interface IJoypadListener
{
    void OnJoypadShown(DrareTo.DashboardJoypadView joypad);
    void OnJoypadHidden(DrareTo.DashboardJoypadView joypad);
    void OnJoypadLayout(DrareTo.DashboardJoypadView joypad, Android.Graphics.Rect bounds);
    void OnJoypadMeasured(DrareTo.DashboardJoypadView joypad, Android.Graphics.Rect bounds);
}
