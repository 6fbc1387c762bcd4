using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

/// <summary>
/// Hooks forwarded from an Android activity to a component.
/// </summary>
internal interface IActivityLifecycle
{
    bool IsInForeground { get; }
    void OnInitialize();
    void OnAttachActivity(Activity activity);
    void OnResume();
    void OnPause();
    void OnRestoreState(Bundle state);
    void OnStop();
    void OnDestroy();
    void OnLowMemory();
    void OnDetach();
    void OnPrepare();
    void OnSaveState(Bundle state);
    /// <summary>
    /// The menu hooks return a bool, which the activity can pass back to Android.
    /// </summary>
    bool OnCreateMenu(IMenu menu);
    bool OnPrepareMenu(IMenu menu);
    bool OnMenuItemSelected(IMenuItem item);
    /// <summary>
    /// Result is the Android activity result code.
    /// </summary>
    void OnActivityResult(int requestCode, Result resultCode, Intent data);
    void OnTrimMemory(int level);
    void OnUserLeave();
    /// <summary>
    /// Returns whether the component handled the back press.
    /// </summary>
    bool OnBackPressed();
    void OnConfigurationChanged();
}
