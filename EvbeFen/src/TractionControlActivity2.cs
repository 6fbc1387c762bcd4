/*
 * Shows a screen with two buttons that switch traction on or off through the device held by
 * LoggingPreferencesManager, cast to ProfileSynchronizer. OnCreate subscribes to the device's
 * state, active and error events, and OnDestroy removes those handlers. State events move the
 * button selection, active events swap the status text, and errors go to ShowErrorMessage. Without
 * a device, both buttons are disabled and the disabled-traction text is shown.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;

using DrareTo.Droid;

[Activity(Label = "Traction Control")]
internal class TractionControlActivity2 : PresenterActivity
{

    Button mDisableTraction, mEnableTraction;
    ProfileSynchronizer mTractionControlFunctions { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When redirected, no fields are set, so mTractionControlFunctions stays null and
        // OnDestroy skips unsubscribing.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.traction_control2);

        var toolbar = FindViewById<Toolbar>(Resource.Id.ActionBarToolbar);
        SetActionBar(toolbar);

        mDisableTraction = FindViewById<Button>(Resource.Id.ButtonDisableTraction);
        mDisableTraction.Click += DisableTraction;

        mEnableTraction = FindViewById<Button>(Resource.Id.ButtonEnableTraction);
        mEnableTraction.Click += EnableTraction;

        // The explicit cast leaves a null device null, which the branch below handles.
        mTractionControlFunctions = (ProfileSynchronizer)LoggingPreferencesManager.Instance.Device;

        if (mTractionControlFunctions != null)
        {
            // Selects the button matching the current IsActive4 value before any event arrives.
            ShowTractionState(mTractionControlFunctions.IsActive4());

            mTractionControlFunctions.StateChanged += MTractionControlFunctions_StateChanged;
            mTractionControlFunctions.ActiveChanged += MTractionControlFunctions_ActiveChanged;
            mTractionControlFunctions.ErrorRaised += MTractionControlFunctions_ErrorRaised;

            IsTractionEnabled();
        }
        else
        {
            //no reference to control module so set all buttons to disabled
            mDisableTraction.Enabled = false;
            mEnableTraction.Enabled = false;

            IsTractionDisabled();
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The screen stays awake only between OnStart and OnStop.
        Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    protected override void OnStop()
    {
        // re-allow sleep
        Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        // The device is read from LoggingPreferencesManager.Instance rather than created here, so
        // removing the handlers stops its events from reaching this activity after it is
        // destroyed.
        if (mTractionControlFunctions != null)
        {
            mTractionControlFunctions.StateChanged -= MTractionControlFunctions_StateChanged;
            mTractionControlFunctions.ActiveChanged -= MTractionControlFunctions_ActiveChanged;
            mTractionControlFunctions.ErrorRaised -= MTractionControlFunctions_ErrorRaised;
        }

        base.OnDestroy();
    }

    void MTractionControlFunctions_StateChanged(object sender, bool e)
    {
        ShowTractionState(e);
    }

    /// <summary>
    /// True clears the status line, and false shows the disabled-traction text.
    /// </summary>
    void MTractionControlFunctions_ActiveChanged(object sender, bool e)
    {
        if (e)
            IsTractionEnabled();
        else
            IsTractionDisabled();
    }

    void MTractionControlFunctions_ErrorRaised(object sender, String e)
    {
        ShowErrorMessage(e);
    }

    void ShowTractionState(bool raction)
    {
        IsTractionDisabled(raction);
    }

    void IsTractionEnabled()
    {
        FindViewById<TextView>(Resource.Id.ModuleValuesStatus).Text = "";
    }

    void IsTractionDisabled()
    {
        FindViewById<TextView>(Resource.Id.ModuleValuesStatus).Text = GetText(Resource.String.text_disabletraction);
    }

    void DisableTraction(object sender, EventArgs e)
    {
        SetTraction(false);
    }

    void EnableTraction(object sender, EventArgs e)
    {
        SetTraction(true);
    }

    void SetTraction(bool status)
    {
        try
        {
            // If SetActive throws, the next line is skipped, so the button selection keeps its old
            // state and only the error message appears.
            mTractionControlFunctions.SetActive(status);
            IsTractionDisabled(status);
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    /// <summary>
    /// Exactly one button ends up selected: true selects the enable button, and false selects the
    /// disable button.
    /// </summary>
    void IsTractionDisabled(bool status)
    {
        mDisableTraction.Selected = !status;
        mEnableTraction.Selected = status;
    }
}
