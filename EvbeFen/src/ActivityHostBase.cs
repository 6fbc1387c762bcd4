/*
 * Each IActivityLifecycle entry point forwards to an overridable method of the same meaning, so a
 * subclass overrides only the events it cares about and the rest do nothing. The Activity property
 * is null until OnAttachActivity stores a host of the right type, and OnDetachActivity clears it
 * again. Nothing in this class calls the hooks by itself; it only reacts to callers of the
 * interface.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

/// <summary>
/// Adapts host-screen events onto overridable hooks for one attached host of type TActivity. Attach
/// must precede use, and OnDetachActivity releases the host again.
/// </summary>
internal abstract class ActivityHostBase<TActivity> : IActivityLifecycle where TActivity : Activity
{
    /// <summary>
    /// Only derived classes can set this; the base class never reads or changes it.
    /// </summary>
    public bool IsBusy { get; protected set; }

    /// <summary>
    /// Only OnAttachActivity and OnDetachActivity change this, so it is null before attach and
    /// after detach.
    /// </summary>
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
        // A second attach without a detach in between throws, so one wrapper holds at most one
        // host at a time.
        if (Activity != null)
            throw new InvalidOperationException(ResourceText.GetString(839092));

        // The type pattern rejects both null and hosts of another type, e.g. a plain Activity
        // passed to a wrapper for a derived activity type throws, leaving Activity still null.
        if (!(hostActivity is TActivity validatedHost))
            throw new Exception(ResourceText.GetString(839060));

        Activity = validatedHost;
    }

    public void OnDetachActivity()
    {
        // Detaching before attaching, or detaching twice, throws instead of passing silently.
        if (Activity == null)
            throw new InvalidOperationException(ResourceText.GetString(838965));

        Activity = null;
    }

    protected virtual void OnFirstCreate()
    {
    }

    protected virtual void OnFinalDestroy()
    {
    }

    protected virtual void OnCreateWithState(Bundle savedInstanceState)
    {
    }

    protected virtual void OnStarted()
    {
    }

    protected virtual void OnResumed()
    {
    }

    protected virtual void OnPaused()
    {
    }

    protected virtual void OnStopped()
    {
    }

    protected virtual void OnDestroyed()
    {
    }

    protected virtual void OnSaveState(Bundle outState)
    {
    }

    public virtual bool OnCreateOptionsMenu(IMenu menu)
    {
        // Returning true by default keeps the options menu enabled even when a subclass adds no
        // items.
        return true;
    }

    public virtual bool OnPrepareOptionsMenu(IMenu menu)
    {
        return true;
    }

    public virtual bool OnOptionsItemSelected(IMenuItem item)
    {
        // False reports the item as not handled here, so other handling may still process it.
        return false;
    }

    protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
    }

    protected virtual void OnCountdownTick(int millisUntilFinished)
    {
    }

    protected virtual void OnCountdownFinished()
    {
    }

    public virtual bool HandleBackPressed()
    {
        // False reports the back press as not consumed by this wrapper.
        return false;
    }

    public virtual void OnLowMemoryWarning()
    {
    }

    #region Android Lifecycle Methods Calls

    /// <summary>
    /// Explicit implementations keep these calls off the public surface, so they are reachable only
    /// through the interface.
    /// </summary>
    void IActivityLifecycle.OnFirstCreate()
    {
        OnFirstCreate();
    }

    void IActivityLifecycle.OnFinalDestroy()
    {
        OnFinalDestroy();
    }

    void IActivityLifecycle.OnCreateWithState(Bundle savedInstanceState)
    {
        OnCreateWithState(savedInstanceState);
    }

    void IActivityLifecycle.OnStarted()
    {
        OnStarted();
    }

    void IActivityLifecycle.OnResumed()
    {
        OnResumed();
    }

    void IActivityLifecycle.OnPaused()
    {
        OnPaused();
    }

    void IActivityLifecycle.OnStopped()
    {
        OnStopped();
    }

    void IActivityLifecycle.OnDestroyed()
    {
        OnDestroyed();
    }

    void IActivityLifecycle.OnSaveState(Bundle outState)
    {
        OnSaveState(outState);
    }

    /// <summary>
    /// Unlike the explicit members, the menu and back entry points are public and forward to public
    /// virtual hooks.
    /// </summary>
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

    void IActivityLifecycle.OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        OnActivityResult(requestCode, resultCode, data);
    }

    void IActivityLifecycle.OnCountdownTick(int millisUntilFinished)
    {
        OnCountdownTick(millisUntilFinished);
    }

    void IActivityLifecycle.OnCountdownFinished()
    {
        OnCountdownFinished();
    }

    public bool OnBackPressed()
    {
        return HandleBackPressed();
    }

    void IActivityLifecycle.OnLowMemoryWarning()
    {
        OnLowMemoryWarning();
    }
    #endregion
}
