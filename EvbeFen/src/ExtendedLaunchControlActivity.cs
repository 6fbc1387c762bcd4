using System;
using Android.App;
using Android.OS;
using Android.Widget;

/// <summary>
/// Activity to control launch modes
/// </summary>
[Activity(Label = "Launch Control")]
class ExtendedLaunchControlActivity : PresenterActivity
{
    /// <summary>
    /// Triggerpoint input data
    /// </summary>
    private DataBlock _lcIN;

    /// <summary>
    /// Triggerpoint input seekbar
    /// </summary>
    private SeekBar _lcsbTriggerPoint;

    /// <summary>
    /// Triggerpoint input textview
    /// </summary>
    private TextView _lctvTriggerPoint;

    /// <summary>
    /// Max Input seekbars
    /// </summary>
    private SeekBar[] _lcsbMaxInput;

    /// <summary>
    /// MAX Input textbiews
    /// </summary>
    private TextView[] _lctvMaxInput;

    private SignalChannel _lcControlData;
    private SignalChannel lcControlData { get => _lcControlData; set => _lcControlData = value; }

    /// <summary>
    /// Initializer functions
    /// </summary>
    /// <param name="savedInstanceState"></param>
    protected override void OnCreate(Bundle savedInstanceState)
    {
        DataBlock lccInputTmp;

        base.OnCreate(savedInstanceState);
        // When launch is redirected nothing is set up, so the view fields stay null and no device
        // events are subscribed.
        if (IsLaunchRedirected) { return; }

        SetContentView(Resource.Layout.launch_control2);

        // init all views in layout
        SetActionBar(FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
        _lctvTriggerPoint = FindViewById <TextView> (Resource.Id.TriggerLabel);
        _lcsbTriggerPoint = FindViewById<SeekBar>(Resource.Id.TriggerSeekBar);
        _lcsbMaxInput = new SeekBar[] {
            FindViewById<SeekBar>(Resource.Id.InputSeekBar1),
            FindViewById<SeekBar>(Resource.Id.InputSeekBar2),
            FindViewById<SeekBar>(Resource.Id.InputSeekBar3),
            FindViewById<SeekBar>(Resource.Id.InputSeekBar4),
        };
        _lctvMaxInput = new TextView[] {
            FindViewById<TextView>(Resource.Id.InputLabel1),
            FindViewById<TextView>(Resource.Id.InputLabel2),
            FindViewById<TextView>(Resource.Id.InputLabel3),
            FindViewById<TextView>(Resource.Id.InputLabel4),
        };

        // init value change callback
        _lcsbTriggerPoint.ProgressChanged += TriggerPointValue_SeekBarChanged;

        _lcsbMaxInput[0].ProgressChanged += MaxInputValue_SeekBar1Changed;
        _lcsbMaxInput[1].ProgressChanged += MaxInputValue_SeekBar2Changed;
        _lcsbMaxInput[2].ProgressChanged += MaxInputValue_SeekBar3Changed;
        _lcsbMaxInput[3].ProgressChanged += MaxInputValue_SeekBar4Changed;

        // update local data
        lcControlData = (SignalChannel)(object)LoggingPreferencesManager.Instance.Device;

        // Without a device _lcIN stays null and all seekbars are hidden below, so the user change
        // handlers, which read _lcIN, cannot fire.
        if (lcControlData != null)
        {
            UpdateGUI_OnDeviceConnected();

            // The first frame is shown before FrameReady is subscribed so the screen has values
            // even if no event follows.
            lccInputTmp = lcControlData.GetFrame();

            this.UpdateViewValues(lccInputTmp);
            // _lcIN is stored after the views update, keeping it the last frame that was shown.
            _lcIN = lccInputTmp;

            // These three handlers must match the removals in OnDestroy, or the device keeps a
            // reference to this destroyed activity.
            lcControlData.FrameReady += LcController_OnLaunchDataChanged;
            lcControlData.ActiveChanged += LcController_OnLaunchAvailableChanged;
            lcControlData.ErrorRaised += LcController_OnError;
            return;
        }

        // no device: hide all value boxes
        _lctvTriggerPoint.Visibility = Android.Views.ViewStates.Gone;
        _lcsbTriggerPoint.Visibility = Android.Views.ViewStates.Gone;
        foreach (SeekBar lcTmp in _lcsbMaxInput) { lcTmp.Visibility = Android.Views.ViewStates.Gone; }
        foreach (TextView ltvTmp2 in _lctvMaxInput) { ltvTmp2.Visibility = Android.Views.ViewStates.Gone; }

        UpdateGUI_OnDeviceUnavailable();
    }

    /// <summary>
    /// Keep screen on while the activity is visible
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        // KeepScreenOn is set in OnStart and cleared in OnStop so it only applies while the
        // activity is visible.
        Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
    }

    /// <summary>
    /// Allow screen sleep on stop for battery save
    /// </summary>
    protected override void OnStop()
    {
        Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
        base.OnStop();
    }

    /// <summary>
    /// Shutdown connections
    /// </summary>
    protected override void OnDestroy()
    {
        if (lcControlData != null)
        {
            // settings
            lcControlData.FrameReady -= LcController_OnLaunchDataChanged;
            lcControlData.ActiveChanged -= LcController_OnLaunchAvailableChanged;
            lcControlData.ErrorRaised -= LcController_OnError;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Recive data change
    /// </summary>
    /// <param name="sender">unused</param>
    /// <param name="e">New data block</param>
    void LcController_OnLaunchDataChanged(object sender, DataBlock e)
    {
        UpdateViewValues(e);
        // The incoming frame replaces the local copy, so values set by the user and not yet echoed
        // back are overwritten by the device's state.
        _lcIN = e;
    }
    
    /// <summary>
    /// Recive availability change
    /// </summary>
    /// <param name="sender">unused</param>
    /// <param name="e">Launch Available</param>
    void LcController_OnLaunchAvailableChanged(object sender, bool e)
    {
        if (e){ UpdateGUI_OnDeviceConnected(); }
        else { UpdateGUI_OnDeviceUnavailable(); }
    }

    /// <summary>
    /// Show error reported by the device
    /// </summary>
    /// <param name="sender">unused</param>
    /// <param name="e">Error message</param>
    void LcController_OnError(object sender, string e)
    {
        ShowErrorMessage(e);
    }

    /// <summary>
    /// Update all values
    /// </summary>
    /// <param name="LC">Source values</param>
    void UpdateViewValues(DataBlock LC)
    {
        // Uses Index both as the bit to test in Code and, below, as the max input slot to
        // highlight; when the bit is clear the trigger point controls are disabled and greyed.
        bool active = LC.Index < 0 || EndianConverter.TestBit(LC.Code, LC.Index);
        int inputCount;

        LCUpdateSeekBar(_lcsbTriggerPoint, LC.Rank, LC.Group, LC.Kind);
        LCUpdateTextViewTriggerPointValue(LC.Rank);
        LCUpdateSeekBar(_lcsbTriggerPoint, active);
        LCUpdateSeekBar(_lctvTriggerPoint, active);

        inputCount = LC.Values.Length;

        for(int i = 0; i < _lcsbMaxInput.Length; ++i)
        {
            int input = i + 1;
            SeekBar sb = _lcsbMaxInput[i];
            TextView tv = _lctvMaxInput[i];

            // Slots past the number of values in the frame are hidden, so a frame with two values
            // shows only the first two seekbars and labels.
            if (input > inputCount)
            {
                sb.Visibility = Android.Views.ViewStates.Gone;
                tv.Visibility = Android.Views.ViewStates.Gone;
                continue;
            }

            bool selected = i == LC.Index;

            sb.Visibility = Android.Views.ViewStates.Visible;
            // Decimal values are scaled by 10 so the integer seekbar has one decimal step: 2.5
            // with range 1.0..4.0 gives value 25, min 10, max 40, so Progress 15 of Max 30.
            LCUpdateSeekBar(sb, (int)(LC.Values[i] * 10), (int)(LC.Minimums[i] * 10), (int)(LC.Maximums[i] * 10));
            LCUpdateSeekBar(sb, selected);

            tv.Visibility = Android.Views.ViewStates.Visible;
            LCUpdateMaxInputTextViewValue(input, inputCount, LC.Values[i]);
            LCUpdateSeekBar(tv, selected);
        }

        Android.Views.View multiInputView = FindViewById<Android.Views.View>(Resource.Id.LayoutMultiInput);
        if (multiInputView != null)
        {
            // The container with id 2131165379 is only shown for three or more inputs; the null
            // check lets layouts without it still work.
            multiInputView.Visibility = inputCount > 2 ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }
    }

    /// <summary>
    /// Lock/Unlock seekbar when user is using it
    /// </summary>
    /// <param name="sb">source seekbar</param>
    /// <param name="UnlockSB">if true Unlock seekbar else Lock</param>
    static void LCUpdateSeekBar(SeekBar sb, bool UnlockSB)
    {
        sb.Enabled = UnlockSB; 
    }

    /// <summary>
    /// Set textview to grey if option is not active
    /// </summary>
    /// <param name="tv">source textview</param>
    /// <param name="UnlockTV">if true Unlock textview else Lock</param>
    static void LCUpdateSeekBar(TextView tv, bool UnlockTV)
    {
        tv.SetTextColor(UnlockTV == true ? Android.Graphics.Color.Black : Android.Graphics.Color.LightGray); 
    }

    /// <summary>
    /// Update seekbar positiont to current value
    /// </summary>
    /// <param name="sb">source seekbar</param>
    /// <param name="value">current seekbar value</param>
    /// <param name="min">min int value</param>
    /// <param name="max">max int value</param>
    static void LCUpdateSeekBar(SeekBar sb, int value, int min, int max)
    {
        if (value < min) { value = min; }
        if (value > max) { value = max; }

        // SeekBar progress starts at 0, so the range is shifted by min: value 45 with min 20 and
        // max 80 gives Max 60 and Progress 25. Clamping first keeps Progress inside 0..Max.
        sb.Max = max - min;
        sb.Progress = value - min;
    }
    
    /// <summary>
    /// Update textview triggerpoint value
    /// </summary>
    /// <param name="triggerPoint">value to display</param>
    void LCUpdateTextViewTriggerPointValue(int triggerPoint)
    {
        _lctvTriggerPoint.Text = string.Format(ResourceText.GetString(844224), triggerPoint);
    }

    /// <summary>
    /// Update textview max input value
    /// </summary>
    /// <param name="count">number of the input, starting at 1</param>
    /// <param name="total">number of inputs in use</param>
    /// <param name="value">value to display</param>
    void LCUpdateMaxInputTextViewValue(int count, int total, decimal value)
    {
        // A single input uses a label format without its number; otherwise the label shows the
        // 1-based input number and the value.
        if (total == 1) { _lctvMaxInput[count - 1].Text = string.Format(ResourceText.GetString(844216), value); }
        else{ _lctvMaxInput[count - 1].Text = string.Format(ResourceText.GetString(844213), count, value); }
    }
   
    /// <summary>
    /// Update text if when device is connected
    /// </summary>
    void UpdateGUI_OnDeviceConnected()
    {
        FindViewById<TextView>(Resource.Id.ModuleValuesStatus).Text = "";
    }

    /// <summary>
    /// Update text if when device is not connected
    /// </summary>
    void UpdateGUI_OnDeviceUnavailable()
    {
        FindViewById<TextView>(Resource.Id.ModuleValuesStatus).Text = ResourceText.GetString(844184);
    }

    void ControlMaxInputValue(int position, SeekBar sb)
    {
        decimal minValue, maxValue;

        minValue = _lcIN.Minimums[position];
        maxValue = _lcIN.Maximums[position];

        // get new value using progress of seekbar
        decimal value = minValue + (decimal)sb.Progress / 10;

        // keep it inside the allowed range
        value = lcControlData.ClampDecimal(value, minValue, maxValue);
        
        // Only a changed value is sent to the device, so repeated progress events at the same
        // position cause no extra SetSample calls. Position must be a valid index into Values,
        // Minimums and Maximums.
        if(value != _lcIN.Values[position])
        { 
            // if new value is not same as old, update launch controll setting data
            lcControlData.SetSample(value, position);
        }
        else
        {
            // else dont update an dont continue
            return;
        }

        // update local data and text views
        _lcIN.Values[position] = value;
        LCUpdateMaxInputTextViewValue(position + 1, _lcIN.Values.Length, value);
    }

    void ControlTriggerPoint(SeekBar sb)
    {
        int minValue, MaxValue, triggerPoint;

        // Group and Kind are the lower and upper bounds of Rank here; the seekbar range is built
        // from the same pair in UpdateViewValues, so Progress maps back as Group + Progress.
        minValue = _lcIN.Group;
        MaxValue = _lcIN.Kind;

        // get new value using progress of seekbar
        int newTriggerPoint = minValue + sb.Progress;

        // keep it inside the allowed range
        triggerPoint = lcControlData.ClampInt(newTriggerPoint, minValue, MaxValue);

        // As with the max inputs, SetIndex is only called when the clamped value differs from the
        // stored Rank.
        if (triggerPoint != _lcIN.Rank)
        {
            // if new value is not same as old, update launch controll setting data
            lcControlData.SetIndex(triggerPoint);
        }
        else
        {
            // else dont update an dont continue
            return;
        }

        // update local data and text views
        _lcIN.Rank = triggerPoint;
        LCUpdateTextViewTriggerPointValue(triggerPoint);
    }

    private void TriggerPointValue_SeekBarChanged(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        // Progress changes made in code from UpdateViewValues have FromUser false, so they never
        // echo back to the device as new settings.
        if (e.FromUser == true)
        {
            ControlTriggerPoint((SeekBar)sender);
        }
    }

    private void MaxInputValue_SeekBar1Changed(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == true)
        {
            ControlMaxInputValue(0, (SeekBar)sender);
        }
    }

    private void MaxInputValue_SeekBar2Changed(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == true)
        {
            ControlMaxInputValue(1, (SeekBar)sender);
        }
    }

    private void MaxInputValue_SeekBar3Changed(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == true)
        {
            ControlMaxInputValue(2, (SeekBar)sender);
        }
    }

    private void MaxInputValue_SeekBar4Changed(object sender, SeekBar.ProgressChangedEventArgs e)
    {
        if (e.FromUser == true)
        {
            ControlMaxInputValue(3, (SeekBar)sender);
        }
    }
}
