/*
 * Keeps one presenter per activity type in a static map so it survives re-creation of the
 * activity, and forwards each lifecycle, menu, back, result and state callback to it. OnCreate may
 * first redirect the process's first-opened activity to the launch activity. It then restores the
 * progress-overlay state and any running countdown from the bundle and the static map, and finally
 * creates or reuses the presenter. OnDestroy detaches the presenter and countdown, and drops them
 * from the static maps only when the activity is finishing. The StartActivityOnce overloads
 * suppress repeat launches until the next OnPause.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using AndroidHUD;
using AndroidX.Fragment.App;

/// <summary>
/// Base activity which keeps a presenter alive across re-creation, and manages
/// the progress overlay and an optional countdown timer.
/// </summary>
[Activity(Label = "ActivityBase")]
internal abstract class PresenterActivity : FragmentActivity
{
    private const int ColorControlNormalAttribute = 16843817;

    /// <summary>
    /// Static maps keyed by the concrete activity type hold at most one entry per type. They
    /// outlive single instances, so a re-created activity of the same type finds the presenter and
    /// countdown that its predecessor left.
    /// </summary>
    private static Dictionary<Type, IActivityLifecycle> _presenters;
    private static Dictionary<Type, ActivityCountdown> _countdowns;
    /// <summary>
    /// Static and true until the first OnCreate that reaches the check in RedirectToLaunchActivity,
    /// so the redirect can happen at most once per process.
    /// </summary>
    private static bool _isFirstCreate;
    /// <summary>
    /// Null means OnCreate applies no theme.
    /// </summary>
    private static int? _themeResource;

    /// <summary>
    /// The overlay state is kept in fields so that OnSaveInstanceState can store it and a
    /// re-created instance can redraw the overlay. Clearing the overlay writes -1 into
    /// _progressValue.
    /// </summary>
    private ProgressState _progressState;
    private string _progressMessage;
    private int _progressValue;
    private IActivityLifecycle _presenter;
    private ActivityCountdown _countdown;
    /// <summary>
    /// Set after a StartActivityOnce call launches something and cleared in OnPause. Repeated calls
    /// before this activity pauses, such as double taps, therefore start only one activity.
    /// </summary>
    private bool _isStartingActivity;

    static PresenterActivity()
    {
        _presenters = new Dictionary<Type, IActivityLifecycle>();
        _countdowns = new Dictionary<Type, ActivityCountdown>();
        _isFirstCreate = true;
    }

    protected PresenterActivity()
    {
    }

    /// <summary>
    /// Compares the component class of this activity's intent with that of the package's launch
    /// intent.
    /// </summary>
    private bool IsLaunchActivity
    {
        get
        {
            Intent launchIntent = PackageManager.GetLaunchIntentForPackage(PackageName);
            return Intent.Component.ClassName == launchIntent.Component.ClassName;
        }
    }

    protected bool IsTimerRunning
    {
        get { return _countdown != null; }
    }

    protected bool IsProgressShown { get; private set; }

    protected bool IsLaunchRedirected { get; private set; }

    protected virtual bool ShowsHomeAsUp
    {
        get { return false; }
    }

    protected virtual Type PresenterType
    {
        get { return null; }
    }

    public IActivityLifecycle Presenter
    {
        get { return _presenter; }
    }

    public bool IsFreshStart { get; private set; }

    /// <summary>
    /// Sets the theme applied to every activity when it is created.
    /// </summary>
    public static void SetThemeResource(int themeResource)
    {
        _themeResource = themeResource;
    }

    public void StartActivityOnce(Type activityType)
    {
        if (_isStartingActivity)
            return;
        StartActivity(activityType);
        _isStartingActivity = true;
    }

    public void StartActivityOnce(Intent intent)
    {
        if (_isStartingActivity)
            return;
        StartActivity(intent);
        _isStartingActivity = true;
    }

    public void StartActivityOnce(Intent intent, Bundle options)
    {
        if (_isStartingActivity)
            return;
        StartActivity(intent, options);
        _isStartingActivity = true;
    }

    public void StartActivityOnce(Type activityType, int requestCode)
    {
        if (_isStartingActivity)
            return;
        StartActivityForResult(activityType, requestCode);
        _isStartingActivity = true;
    }

    public void StartActivityOnce(Intent intent, int requestCode)
    {
        if (_isStartingActivity)
            return;
        StartActivityForResult(intent, requestCode);
        _isStartingActivity = true;
    }

    public void StartActivityOnce(Intent intent, int requestCode, Bundle options)
    {
        if (_isStartingActivity)
            return;
        StartActivityForResult(intent, requestCode, options);
        _isStartingActivity = true;
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        Type activityType = GetType();
        string message = string.Format(ResourceText.GetString(838851), savedInstanceState == null, Title, activityType.Name);
        System.Diagnostics.Trace.TraceInformation(message);

        // Applied before base.OnCreate so the theme is in effect before any view is inflated.
        if (_themeResource.HasValue)
            SetTheme(_themeResource.Value);

        base.OnCreate(savedInstanceState);

        // When this redirects, the rest of OnCreate is skipped, so no presenter or countdown is
        // set up and OnDestroy later finds _presenter null.
        RedirectToLaunchActivity();
        if (IsLaunchRedirected)
            return;

        // A null bundle means a fresh start. Otherwise this is a re-creation, and the saved
        // overlay state is read back and redrawn.
        IsFreshStart = savedInstanceState == null;
        if (!IsFreshStart)
        {
            _progressState = (ProgressState)savedInstanceState.GetInt(ResourceText.GetString(838800));
            _progressMessage = savedInstanceState.GetString(ResourceText.GetString(838792));
            _progressValue = savedInstanceState.GetInt(ResourceText.GetString(838786));
            UpdateProgressHud();

            // Reattaches a countdown started by an earlier instance of this type so its ticks
            // reach this instance. If there is none, _countdown stays null.
            _countdowns.TryGetValue(activityType, out _countdown);
            _countdown?.Attach(this);
        }

        if (PresenterType == null)
            return;

        if (IsFreshStart)
        {
            // A presenter still stored on a fresh start means one already exists for this type,
            // and that case throws.
            if (_presenters.ContainsKey(activityType))
                throw new Exception(ResourceText.GetString(838782));
            _presenter = (IActivityLifecycle)Activator.CreateInstance(PresenterType);
            _presenters.Add(activityType, _presenter);
        }
        else
        {
            // Creates a new presenter if re-created with a bundle but no stored presenter, for
            // example after the process was restarted and the static map was emptied; it holds
            // none of the old state, so it starts as on a fresh start.
            if (!_presenters.TryGetValue(activityType, out _presenter))
            {
                _presenter = (IActivityLifecycle)Activator.CreateInstance(PresenterType);
                _presenters.Add(activityType, _presenter);
                IsFreshStart = true;
            }
        }

        // Calls run in this order: attach, then OnFirstCreate only when starting fresh, then
        // OnCreateWithState with the bundle, which may be null.
        _presenter.OnAttachActivity(this);
        if (IsFreshStart)
            _presenter.OnFirstCreate();
        _presenter.OnCreateWithState(savedInstanceState);
    }

    protected override void OnDestroy()
    {
        Type activityType = GetType();
        string message = string.Format(ResourceText.GetString(838758), IsFinishing, Title, activityType.Name);
        System.Diagnostics.Trace.TraceInformation(message);

        // The presenter gets OnDestroyed on every destroy but OnFinalDestroy only when finishing.
        // It stays in the map otherwise, so a configuration change hands it to the next instance.
        if (_presenter != null)
        {
            _presenter.OnDestroyed();
            if (IsFinishing)
                _presenter.OnFinalDestroy();
            _presenter.OnDetachActivity();
            if (IsFinishing)
                _presenters.Remove(activityType);
        }

        // A finishing activity cancels its countdown. Otherwise the timer keeps running detached,
        // and its callbacks are dropped until the next instance attaches in OnCreate.
        if (_countdown != null)
        {
            if (IsFinishing)
                CancelCountdown();
            else
                _countdown.Detach();
        }

        AndHUD.Shared.Dismiss(this);
        base.OnDestroy();
    }

    protected override void OnStart()
    {
        base.OnStart();

        if (!IsLaunchActivity && !ShowsHomeAsUp)
        {
            ActionBar?.SetDisplayHomeAsUpEnabled(true);
        }

        _presenter?.OnStarted();
    }

    protected override void OnStop()
    {
        _presenter?.OnStopped();
        base.OnStop();
    }

    protected override void OnResume()
    {
        base.OnResume();
        _presenter?.OnResumed();
    }

    protected override void OnPause()
    {
        base.OnPause();
        // Re-enables StartActivityOnce once this activity leaves the foreground.
        if (_isStartingActivity)
            _isStartingActivity = false;
        _presenter?.OnPaused();
    }

    public override void OnLowMemory()
    {
        base.OnLowMemory();
        _presenter?.OnLowMemoryWarning();
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        bool handled = false;
        if (_presenter != null)
            handled = _presenter.OnCreateMenu(menu);

        if (ActionBar != null)
        {
            // Tints every menu icon with the color that ColorControlNormalAttribute resolves to in
            // the action bar's themed context. Mutate runs first so the tint goes to this icon's
            // own drawable state rather than state shared with other uses of the drawable.
            Color tint = ResolveThemeColor(ColorControlNormalAttribute, ActionBar.ThemedContext.Theme);
            for (int i = 0; i < menu.Size(); i++)
            {
                var icon = menu.GetItem(i)?.Icon;
                icon?.Mutate();
                icon?.SetTint(tint.ToArgb());
            }
        }

        // With a presenter, its OnCreateMenu result is returned; base runs only when there is no
        // presenter.
        if (_presenter != null)
            return handled;
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnPrepareOptionsMenu(IMenu menu)
    {
        if (_presenter != null)
            return _presenter.OnPrepareMenu(menu);
        return base.OnPrepareOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (_presenter != null && _presenter.OnMenuItemSelected(item))
            return true;
        return base.OnOptionsItemSelected(item);
    }

    /// <summary>
    /// Handle back button.
    /// </summary>
    public override void OnBackPressed()
    {
        if (_presenter != null)
        {
            // While the presenter reports IsBusy, back presses are ignored.
            if (_presenter.IsBusy)
                return;
            // A true result means the presenter consumed the press.
            if (_presenter.OnBackPressed())
                return;
        }
        base.OnBackPressed();
    }

    public override bool OnNavigateUp()
    {
        // Up navigation reuses back handling. The return value is true only when that handling
        // finished the activity.
        OnBackPressed();
        return IsFinishing;
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        _presenter?.OnActivityResult(requestCode, resultCode, data);
        base.OnActivityResult(requestCode, resultCode, data);
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);
        // The overlay fields are written before the presenter adds its own state to the same
        // bundle.
        outState.PutString(ResourceText.GetString(838710), _progressMessage);
        outState.PutInt(ResourceText.GetString(838688), (int)_progressState);
        outState.PutInt(ResourceText.GetString(838680), _progressValue);
        _presenter?.OnSaveState(outState);
    }

    public void ShowProgress(string message = null, int progress = -1)
    {
        _progressState = ProgressState.Visible;
        _progressMessage = message;
        _progressValue = progress;
        UpdateProgressHud();
        IsProgressShown = true;
    }

    public void ShowSuccessMessage(string message)
    {
        // Shows a two-second success HUD and clears the stored progress fields without calling
        // UpdateProgressHud, so a later re-creation does not redraw the spinner.
        AndHUD.Shared.ShowSuccess(this, message, MaskType.None, TimeSpan.FromSeconds(2));
        _progressState = ProgressState.None;
        _progressMessage = null;
        _progressValue = -1;
        IsProgressShown = false;
    }

    public void ShowErrorMessage(string message)
    {
        // Same as ShowSuccessMessage, but with the error HUD.
        AndHUD.Shared.ShowError(this, message, MaskType.None, TimeSpan.FromSeconds(2));
        _progressState = ProgressState.None;
        _progressMessage = null;
        _progressValue = -1;
        IsProgressShown = false;
    }

    public void ShowAlert(string message)
    {
        ShowAlertDialog(ResourceText.GetString(838676), message);
    }

    public void ShowAlertDialog(string title, string message)
    {
        // The positive button has an empty handler, so pressing it only closes the dialog.
        new AlertDialog.Builder(this)
            .SetTitle(title)
            .SetMessage(message)
            .SetPositiveButton(ResourceText.GetString(838666), (sender, args) => { })
            .Create()
            .Show();
    }

    public void HideProgress()
    {
        _progressState = ProgressState.None;
        _progressMessage = null;
        _progressValue = -1;
        UpdateProgressHud();
        IsProgressShown = false;
    }

    protected void StartCountdown(int millisInFuture, int countDownInterval)
    {
        // Only one countdown is allowed per instance, so starting a second one without cancelling
        // throws.
        if (_countdown != null)
            throw new InvalidOperationException(ResourceText.GetString(838671));

        // A non-positive interval falls back to the full duration, e.g. StartCountdown(3000)
        // creates a 3000 ms timer with a 3000 ms interval.
        if (countDownInterval <= 0)
            countDownInterval = millisInFuture;

        _countdown = new ActivityCountdown(millisInFuture, countDownInterval);
        _countdown.Attach(this);
        // Registered in the static map so that an instance re-created while the timer runs can
        // reattach to it in OnCreate.
        _countdowns.Add(GetType(), _countdown);
        _countdown.Start();
    }

    protected void StartCountdown(int millisInFuture)
    {
        StartCountdown(millisInFuture, 0);
    }

    protected void CancelCountdown()
    {
        // Does nothing without a countdown. Otherwise it stops the timer, unhooks it and removes
        // its map entry, so no later OnCreate reattaches it.
        if (_countdown == null)
            return;

        _countdown.Cancel();
        _countdown.Detach();
        _countdown = null;
        _countdowns.Remove(GetType());
    }

    /// <summary>
    /// Overridable hooks that by default pass countdown events on to the presenter.
    /// </summary>
    protected virtual void OnCountdownTick(int millisUntilFinished)
    {
        _presenter?.OnCountdownTick(millisUntilFinished);
    }

    protected virtual void OnCountdownFinished()
    {
        _presenter?.OnCountdownFinished();
    }

    protected Color ResolveThemeColor(int attribute, Android.Content.Res.Resources.Theme theme)
    {
        if (theme == null)
            throw new ArgumentNullException(ResourceText.GetString(839157));

        TypedValue value = new TypedValue();
        // Passing true follows references so ResourceId names the final resource. An attribute the
        // theme cannot resolve throws.
        if (!theme.ResolveAttribute(attribute, value, true))
            throw new ArgumentException(ResourceText.GetString(839147), ResourceText.GetString(839135));

        // API 23 and later use the theme-aware GetColor overload; older versions use the overload
        // without a theme.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            return theme.Resources.GetColor(value.ResourceId, theme);
        return theme.Resources.GetColor(value.ResourceId);
    }

    private void UpdateProgressHud()
    {
        // None dismisses the HUD, and Visible shows it with a clear mask and the stored message
        // and value. Any other integer cast from the bundle leaves the HUD as it is.
        if (_progressState == ProgressState.None)
        {
            AndHUD.Shared.Dismiss(this);
            return;
        }

        if (_progressState != ProgressState.Visible)
            return;

        AndHUD.Shared.Show(this, _progressMessage, _progressValue, MaskType.Clear, null, null, true);
    }

    /// <summary>
    /// On the first start of the process, restarts the app from its launch activity
    /// when another activity was opened first.
    /// </summary>
    private void RedirectToLaunchActivity()
    {
        // Activities with ShowsHomeAsUp true never redirect and leave _isFirstCreate set, so a
        // later activity can still perform the check.
        if (ShowsHomeAsUp)
            return;

        if (!_isFirstCreate)
            return;

        // Cleared before the comparison, so only the first qualifying create in the process can
        // redirect.
        _isFirstCreate = false;

        Intent launchIntent = PackageManager.GetLaunchIntentForPackage(PackageName);
        if (Intent.Component.ClassName != launchIntent.Component.ClassName)
        {
            System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(839125));
            // The launch intent is started with ClearTask added. IsLaunchRedirected then tells
            // OnCreate to stop before setting anything up.
            launchIntent.AddFlags(ActivityFlags.ClearTask);
            StartActivity(launchIntent);
            IsLaunchRedirected = true;
        }
    }

    private void HandleCountdownTick(int millisUntilFinished)
    {
        OnCountdownTick(millisUntilFinished);
    }

    private void HandleCountdownFinished()
    {
        // The finished timer is removed from this instance and the map before notifying, so
        // OnCountdownFinished sees IsTimerRunning false and may start a new countdown.
        _countdown = null;
        _countdowns.Remove(GetType());
        OnCountdownFinished();
    }

    /// <summary>
    /// Refers to at most one activity at a time. Attach and Detach move the timer between instances
    /// across re-creation, and callbacks that arrive while it is detached are dropped.
    /// </summary>
    private class ActivityCountdown : CountDownTimer
    {
        private PresenterActivity _activity;

        public ActivityCountdown(int millisInFuture, int countDownInterval)
            : base(millisInFuture, countDownInterval)
        {
        }

        public void Attach(PresenterActivity activity)
        {
            _activity = activity;
        }

        public void Detach()
        {
            _activity = null;
        }

        public override void OnTick(long millisUntilFinished)
        {
            // Narrows the remaining time to int, matching the int durations the timer was created
            // with.
            _activity?.HandleCountdownTick((int)millisUntilFinished);
        }

        public override void OnFinish()
        {
            _activity?.HandleCountdownFinished();
        }
    }

    /// <summary>
    /// Stored in the bundle as its int value and cast back in OnCreate.
    /// </summary>
    private enum ProgressState
    {
        None = 0,
        Visible = 1,
    }
}
