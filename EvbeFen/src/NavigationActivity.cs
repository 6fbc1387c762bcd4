/*
 * Applies the saved tuner to the application, then shows a one-entry controller array holding a
 * new dashboard with a fade transition.
 */
using EvbeFen.Android.Viewtiful;

internal abstract class NavigationActivity : HudViewControllerBase
{
    #region Fields
    #endregion

    #region Protected Methods
    protected void InitializeNavigation()
    {
        ViewController[] newViewControllers;

        ((ApplicationHost)(Activity.Application)).ApplyTuner(SettingsManager.Instance.Tuner);

        // Show the dashboard
        newViewControllers = new ViewController[] { new DashboardViewController() };
        NavigationController.SetViewControllers(newViewControllers, new FadeViewTransition());
        return;
    }
    #endregion
}
