/*
 * Lets the user adjust per-stage values on a connected device with up to four seek bars and keeps
 * those bars in step with the device. OnCreate takes the device from LoggingPreferencesManager,
 * draws its current snapshot through ApplyTable and subscribes to its snapshot, active-state and
 * error events. Snapshot events redraw the bars and replace currentTable. User drags go through
 * ApplySeekBarValue, which sends the new value to the device and patches currentTable in place.
 * With no device, every bar and label is hidden and a disconnected status is shown.
 */
using Android.Graphics;
using Android.OS;
using Android.Widget;
using OxyPlot.Series;
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Content.PM;
using Android.Net;

[Android.App.Activity(Label = "Boost controller")]
class BoostControllerActivity : PresenterActivity
{
    KeyBlock currentTable;
    Android.Widget.SeekBar[] seekBars;
    Android.Widget.TextView[] labels;
    ChartSeries activeSeries;

    ChartSeries ActiveSeries
    {
        get
        {
            return activeSeries;
        }

        set
        {
            activeSeries = value;
        }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // A redirected launch returns before the layout is set, so none of the view fields are
        // filled in.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.boost_controller);
        Android.Widget.SeekBar[] bars =
        {
            FindViewById<Android.Widget.SeekBar>(Resource.Id.InputSeekBar1),
            FindViewById<Android.Widget.SeekBar>(Resource.Id.InputSeekBar2),
            FindViewById<Android.Widget.SeekBar>(Resource.Id.InputSeekBar3),
            FindViewById<Android.Widget.SeekBar>(Resource.Id.InputSeekBar4)
        };

        seekBars = bars;
        Android.Widget.TextView[] captions =
        {
            FindViewById<Android.Widget.TextView>(Resource.Id.InputLabel1),
            FindViewById<Android.Widget.TextView>(Resource.Id.InputLabel2),
            FindViewById<Android.Widget.TextView>(Resource.Id.InputLabel3),
            FindViewById<Android.Widget.TextView>(Resource.Id.InputLabel4)
        };

        labels = captions;
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
        // Each bar is bound to a fixed stage number, so handlers don't need to look up the bar's
        // index.
        seekBars[0].ProgressChanged += OnStage1Changed;
        seekBars[1].ProgressChanged += OnStage2Changed;
        seekBars[3].ProgressChanged += OnStage4Changed;
        seekBars[2].ProgressChanged += OnStage3Changed;
        ActiveSeries = (ChartSeries)LoggingPreferencesManager.Instance.Device;
        if (ActiveSeries != null)
        {
            ShowConnected();
            KeyBlock table;
            table = ActiveSeries.GetSnapshot();
            ApplyTable(table);
            currentTable = table;
            ActiveSeries.SnapshotChanged += OnSnapshotChanged;
            ActiveSeries.ActiveChanged += OnActiveChanged;
            ActiveSeries.ErrorRaised += OnErrorRaised;
            return;
        }

        // With no device, currentTable stays null, so hiding the bars is what stops
        // ApplySeekBarValue from being reached.
        Android.Widget.SeekBar[] hiddenBars = seekBars;
        for (int barIndex = 0; barIndex < hiddenBars.Length; barIndex++)
        {
            hiddenBars[barIndex].Visibility = ViewStates.Gone;
        }

        Android.Widget.TextView[] hiddenLabels = labels;
        for (int labelIndex = 0; labelIndex < hiddenLabels.Length; labelIndex++)
        {
            hiddenLabels[labelIndex].Visibility = ViewStates.Gone;
        }

        ShowDisconnected();
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The screen is kept on only while the activity is started; OnStop clears the flag again.
        Window.AddFlags(WindowManagerFlags.KeepScreenOn);
    }

    protected override void OnStop()
    {
        Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        base.OnStop();
    }

    protected override void OnDestroy()
    {
        // The series outlives the activity, so its handlers are removed here to stop events
        // reaching a destroyed activity.
        if (ActiveSeries != null)
        {
            ActiveSeries.SnapshotChanged -= OnSnapshotChanged;
            ActiveSeries.ActiveChanged -= OnActiveChanged;
            ActiveSeries.ErrorRaised -= OnErrorRaised;
        }

        base.OnDestroy();
    }

    void OnSnapshotChanged(object sender, KeyBlock table)
    {
        ApplyTable(table);
        currentTable = table;
    }

    void OnActiveChanged(object sender, bool active)
    {
        if (active == true)
        {
            ShowConnected();
        }
        else
        {
            ShowDisconnected();
        }
    }

    void OnErrorRaised(object sender, string message)
    {
        ShowErrorMessage(message);
    }

    /// <summary>
    /// The loop is fixed at four slots; slots beyond Segments.Length are hidden, and any segments
    /// past the fourth are not shown. A slot is editable when its index equals Revision, or for
    /// every slot when Revision is -1.
    /// </summary>
    void ApplyTable(KeyBlock table)
    {
        int count = table.Segments.Length;
        for (int index = 0; index < 4; index++)
        {
            bool visible = index + 1 <= count;
            Android.Widget.SeekBar seekBar = seekBars[index];
            Android.Widget.TextView label = labels[index];
            label.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            seekBar.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
            if (visible)
            {
                var point = table.Segments[index];
                bool editable = index == table.Revision || table.Revision == -1;
                ConfigureSeekBar(seekBar, point);
                SetSeekBarEnabled(seekBar, editable);
                UpdateLabel(label, index + 1, count, point.LowerBound);
                SetLabelEnabled(label, editable);
            }
        }

        // The multi-input container is shown only for three or more segments.
        var extraView = FindViewById<Android.Views.View>(Resource.Id.LayoutMultiInput);
        if (extraView != null)
        {
            extraView.Visibility = ((table.Segments.Length <= 2) ? ViewStates.Gone : ViewStates.Visible);
        }
    }

    /// <summary>
    /// Values are scaled by 10 to integers, giving one decimal of seek-bar resolution. For
    /// LowerBound 1.2, UpperBound 0.5 and Increment 2.0, this passes value 12, minimum 5 and
    /// maximum 20.
    /// </summary>
    static void ConfigureSeekBar(Android.Widget.SeekBar seekBar, ValueRange point)
    {
        int value = (int)((decimal)10 * point.LowerBound);
        int minimum = (int)((decimal)10 * point.UpperBound);
        int maximum = (int)((decimal)10 * point.Increment);
        SetSeekBarRange(seekBar, value, minimum, maximum);
    }

    static void UpdateLabel(Android.Widget.TextView label, int stage, int count, decimal value)
    {
        // A single segment uses a format without the stage number.
        if (count == 1)
        {
            label.Text = string.Format(ResourceText.GetString(858769), value);
            return;
        }

        label.Text = string.Format(ResourceText.GetString(858762), stage, value);
    }

    /// <summary>
    /// The bar itself starts at zero, so the range is shifted by the minimum after clamping. With
    /// value 12, minimum 5 and maximum 20, this gives Max 15 and Progress 7; a value of 3 would be
    /// clamped to 5, giving Progress 0.
    /// </summary>
    static void SetSeekBarRange(Android.Widget.SeekBar seekBar, int value, int minimum, int maximum)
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

    static void SetSeekBarEnabled(Android.Widget.SeekBar seekBar, bool enabled)
    {
        seekBar.Enabled = enabled;
    }

    static void SetLabelEnabled(Android.Widget.TextView label, bool enabled)
    {
        label.SetTextColor(enabled ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray);
    }

    void ShowConnected()
    {
        FindViewById<Android.Widget.TextView>(Resource.Id.ModuleValuesStatus).Text = "";
    }

    void ShowDisconnected()
    {
        FindViewById<Android.Widget.TextView>(Resource.Id.ModuleValuesStatus).Text = ResourceText.GetString(858737);
    }

    /// <summary>
    /// This inverts the seek-bar mapping: UpperBound plus Progress/10, rounded to one decimal. With
    /// UpperBound 0.5 and Progress 7 it gives 1.2. Unchanged values return early, so the device
    /// isn't written to twice for the same value.
    /// </summary>
    void ApplySeekBarValue(int stage, Android.Widget.SeekBar seekBar)
    {
        int index = stage - 1;
        decimal value = decimal.Round(currentTable.Segments[index].UpperBound + (decimal)seekBar.Progress / 10, 1);
        if (value == currentTable.Segments[index].LowerBound)
        {
            return;
        }

        ActiveSeries.SetValue(value, stage);
        // currentTable is updated locally, so later drags compare against the value just sent
        // rather than the last snapshot.
        currentTable.Segments[index].LowerBound = value;
        UpdateLabel(labels[index], stage, currentTable.Segments.Length, currentTable.Segments[index].LowerBound);
    }

    void OnStage1Changed(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        // Progress set by code in ApplyTable also fires this event, so only user drags are
        // forwarded to the device.
        if (e.FromUser == false)
        {
            return;
        }

        ApplySeekBarValue(1, (Android.Widget.SeekBar)sender);
    }

    void OnStage2Changed(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == false)
        {
            return;
        }

        ApplySeekBarValue(2, (Android.Widget.SeekBar)sender);
    }

    void OnStage3Changed(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == false)
        {
            return;
        }

        ApplySeekBarValue(3, (Android.Widget.SeekBar)sender);
    }

    void OnStage4Changed(object sender, Android.Widget.SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == false)
        {
            return;
        }

        ApplySeekBarValue(4, (Android.Widget.SeekBar)sender);
    }
}
