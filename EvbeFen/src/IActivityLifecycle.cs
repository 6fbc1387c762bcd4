/*
 * Lists Android activity callbacks as methods an implementer receives: create with and without
 * saved state, start, resume, pause, stop, destroy, saving state, building and preparing menus,
 * menu item selection, activity results, back press and low memory. It adds attach and detach
 * hooks that pass in an Activity, first-create and final-destroy hooks, a countdown tick and
 * finish pair, and a busy flag.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

internal interface IActivityLifecycle
{
    bool IsBusy { get; }
    void OnDetachActivity();
    void OnAttachActivity(Activity activity);
    void OnFirstCreate();
    void OnFinalDestroy();
    void OnCreateWithState(Bundle state);
    void OnStarted();
    void OnResumed();
    void OnPaused();
    void OnStopped();
    void OnDestroyed();
    void OnSaveState(Bundle state);
    bool OnCreateMenu(IMenu menu);
    bool OnPrepareMenu(IMenu menu);
    bool OnMenuItemSelected(IMenuItem item);
    void OnActivityResult(int requestCode, Result resultCode, Intent data);
    void OnCountdownTick(int millisUntilFinished);
    void OnCountdownFinished();
    bool OnBackPressed();
    void OnLowMemoryWarning();
}
