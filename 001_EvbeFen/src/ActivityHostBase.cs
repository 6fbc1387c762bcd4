using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

/// <summary>
/// Adapts host-screen events onto overridable hooks for one attached host of type TActivity. Attach
/// must precede use, and OnInitialize releases the host again.
/// </summary>
internal abstract class ActivityHostBase<TActivity> : IActivityLifecycle where TActivity : Activity
{
    public bool IsInForeground { get; protected set; }

    protected TActivity Activity
    {
        get;
        private set;
    }

    /// <summary>
    /// Attaches the specified host activity to this wrapper.
    /// </summary>
    /// <param name="hostActivity">The host activity to attach to this wrapper.</param>
    public void OnAttachActivity(Activity hostActivity)
    {
        // Only one host may be attached at a time, so a second attach without a release in between
        // throws.
        if (Activity != null)
            throw new InvalidOperationException(ResourceText.GetString(839092));

        // Hosts of any other Activity type are rejected, which lets subclasses use Activity as
        // TActivity without casts.
        if (!(hostActivity is TActivity validatedHost))
            throw new Exception(ResourceText.GetString(839060));

        Activity = validatedHost;
    }

    public void OnInitialize()
    {
        // Releasing requires an attached host, so calling this twice in a row throws on the second
        // call.
        if (Activity == null)
            throw new InvalidOperationException(ResourceText.GetString(838965));

        Activity = null;
    }

    protected virtual void OnPreCreate()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnCreateWithState(Bundle savedInstanceState)
    {
    }

    protected virtual void OnResume2()
    {
    }

    protected virtual void OnPause2()
    {
    }

    protected virtual void OnStop2()
    {
    }

    protected virtual void OnRestart()
    {
    }

    protected virtual void OnDestroy2()
    {
    }

    protected virtual void OnSaveState2(Bundle outState)
    {
    }

    public virtual bool OnCreateOptionsMenu(IMenu menu)
    {
        return true;
    }

    public virtual bool OnPrepareOptionsMenu(IMenu menu)
    {
        return true;
    }

    public virtual bool OnOptionsItemSelected(IMenuItem item)
    {
        return false;
    }

    protected virtual void OnActivityResult2(int requestCode, Result resultCode, Intent data)
    {
    }

    protected virtual void OnTrimMemory2(int level)
    {
    }

    protected virtual void OnLowMemory2()
    {
    }

    public virtual bool HandleBackPressed()
    {
        return false;
    }

    public virtual void OnCleanup()
    {
    }

    #region Android Lifecycle Methods Calls

    /// <summary>
    /// Each public entry point forwards to exactly one hook, and the hook names do not match the
    /// entry names. Overriding OnPreCreate, for example, runs on OnResume, so check this mapping
    /// before choosing a hook.
    /// </summary>
    public void OnResume()
    {
        OnPreCreate();
    }

    public void OnPause()
    {
        OnStart();
    }

    public void OnRestoreState(Bundle savedInstanceState)
    {
        OnCreateWithState(savedInstanceState);
    }

    public void OnStop()
    {
        OnResume2();
    }

    public void OnDestroy()
    {
        OnPause2();
    }

    public void OnLowMemory()
    {
        OnStop2();
    }

    public void OnDetach()
    {
        OnRestart();
    }

    public void OnPrepare()
    {
        OnDestroy2();
    }

    public void OnSaveState(Bundle outState)
    {
        OnSaveState2(outState);
    }

    public bool OnCreateMenu(IMenu menu)
    {
        return OnCreateOptionsMenu(menu);
    }

    public bool OnPrepareMenu(IMenu menu)
    {
        return OnPrepareOptionsMenu(menu);
    }

    public bool OnMenuItemSelected(IMenuItem item)
    {
        return OnOptionsItemSelected(item);
    }

    public void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        OnActivityResult2(requestCode, resultCode, data);
    }

    public void OnTrimMemory(int level)
    {
        OnTrimMemory2(level);
    }

    public void OnUserLeave()
    {
        OnLowMemory2();
    }

    public bool OnBackPressed()
    {
        return HandleBackPressed();
    }

    public void OnConfigurationChanged()
    {
        OnCleanup();
    }
    #endregion
}
