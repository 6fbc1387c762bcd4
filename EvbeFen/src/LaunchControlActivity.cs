/*
 * Shows and edits one integer setting from the logging device's frame: a seek bar and label mirror
 * the frame's Rank within the range Group to Kind, and user moves are sent back through the
 * channel. OnCreate takes the device from LoggingPreferencesManager, renders its current frame and
 * subscribes to frame, active-state and error events, which OnDestroy unsubscribes. Each new frame
 * re-renders the controls and replaces currentValues, which the seek bar handler reads to turn
 * progress back into a value. With no device, the seek bar is hidden and a warning is shown.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

/// <summary>
/// Activity that is responsible for the Launch Control page.
/// </summary>
[Activity(Label = "Launch Control")]
internal class LaunchControlActivity : PresenterActivity
{
    private const int LayoutId = 2131296305;
    private const int SeekBarId = 2131165397;
    private const int ToolbarId = 2131165417;
    private const int ValueLabelId = 2131165428;
    private const int WarningLabelId = 2131165276;

    private DataBlock currentValues;
    private SignalChannel channel;

    private SignalChannel Channel
    {
        get { return channel; }
        set { channel = value; }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // Setup stops here when IsLaunchRedirected is set, so Channel stays null and OnDestroy
        // skips unsubscribing.
        if (IsLaunchRedirected) return;
        SetContentView(LayoutId);

        SetActionBar(FindViewById<Toolbar>(ToolbarId));

        SeekBar buildSeekBar = FindViewById<SeekBar>(SeekBarId);

        buildSeekBar.ProgressChanged += onBuildSeekBarProgressChanged;

        Channel = (SignalChannel)(object)LoggingPreferencesManager.Instance.Device;
        // A missing device hides the seek bar and returns before currentValues is set, so no user
        // move reaches the handler that reads it.
        if (Channel == null)
        {
            buildSeekBar.Visibility = ViewStates.Gone;
            showWarningMessage();
            return;
        }

        hideWarningMessage();
        // The current frame is rendered and stored before subscribing, so the controls are filled
        // even if no event arrives.
        DataBlock values = Channel.GetFrame();
        updateFlashUIForParams(values);
        currentValues = values;

        Channel.FrameReady += OnBuildToFlashParamsChanged;

        Channel.ActiveChanged += onIsFlashableChanged;

        Channel.ErrorRaised += OnErrorInIsFlashableChanged;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The screen stays on only while the activity is visible; OnStop clears the flag.
        Window.AddFlags(WindowManagerFlags.KeepScreenOn);
    }

    protected override void OnStop()
    {
        Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        if (Channel != null)
        {
            Channel.FrameReady -= OnBuildToFlashParamsChanged;
            Channel.ActiveChanged -= onIsFlashableChanged;
            Channel.ErrorRaised -= OnErrorInIsFlashableChanged;
        }
        base.OnDestroy();
    }

    private void OnBuildToFlashParamsChanged(object sender, DataBlock e)
    {
        updateFlashUIForParams(e);
        currentValues = e;
    }

    private void onIsFlashableChanged(object sender, bool e)
    {
        if (e)
        {
            hideWarningMessage();
        }
        else
        {
            showWarningMessage();
        }
    }

    private void OnErrorInIsFlashableChanged(object sender, string newValue)
    {
        ShowErrorMessage(newValue);
    }

    private void updateFlashUIForParams(DataBlock values)
    {
        // The controls are editable when Index is -1, or when EndianConverter.TestBit reports bit
        // Index of Code as set.
        bool enabled = (values.Index == -1
            || EndianConverter.TestBit(values.Code, values.Index));

        SeekBar buildSeekBar = FindViewById<SeekBar>(SeekBarId);
        updateSeekBarForNewValues(buildSeekBar, values.Rank,
            values.Group, values.Kind);
        updateBuildSeekBarUIForEnabledness(buildSeekBar, enabled);
        TextView buldIdTV = FindViewById<TextView>(ValueLabelId);
        buldIdTV.Text = values.Rank.ToString();
        updateBuildIdLabelForEnabledness(buldIdTV, enabled);
    }

    private static void updateBuildIdLabelForEnabledness(TextView textView, bool enabled)
    {
        textView.SetTextColor((enabled) ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray);
    }

    private static void updateBuildSeekBarUIForEnabledness(SeekBar seekBar, bool enabled)
    {
        seekBar.Enabled = enabled;
    }

    /// <summary>
    /// Clamps value into minimum..maximum and maps it onto a zero-based bar: with minimum 3,
    /// maximum 10 and value 12, the value becomes 10, Max is 7 and Progress is 7.
    /// </summary>
    private static void updateSeekBarForNewValues(SeekBar seekBar, int value, int minimum, int maximum)
    {
        if (value < minimum)
        {
            value = minimum;
        }
        if (value > maximum)
        {
            value = maximum;
        }

        seekBar.Max = maximum - minimum;
        seekBar.Progress = value - minimum;
    }

    private void hideWarningMessage()
    {
        TextView warningMessage = FindViewById<TextView>(WarningLabelId);
        warningMessage.Text = "";
    }

    private void showWarningMessage()
    {
        TextView warningMessage = FindViewById<TextView>(WarningLabelId);
        warningMessage.Text = ResourceText.GetString(844253);
    }

    private void onBuildSeekBarProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        // Progress changes made by code, such as those from updateSeekBarForNewValues, are
        // ignored, so re-rendering a frame never writes back to the device.
        if (!e.FromUser) return;

        // Reverses the zero-based mapping: Group 3 plus progress 4 gives 7, which the channel then
        // clamps against Group and Kind.
        int progress = currentValues.Group + e.Progress;
        int id = Channel.ClampInt(progress, currentValues.Group, currentValues.Kind);
        // An unchanged value sends nothing; a new one is sent and stored in currentValues, so
        // later events at the same position don't resend it.
        if (id == currentValues.Rank) return;

        Channel.SetIndex(id);
        currentValues.Rank = id;
        FindViewById<TextView>(ValueLabelId).Text = id.ToString();
    }
}
