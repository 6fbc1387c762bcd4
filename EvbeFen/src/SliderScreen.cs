/*
 * Shows a session's calibration value on a slider and label, and sends slider moves made by the
 * user back to that session. Init subscribes to the session's calibration, state and message
 * events, and DeInit removes the same three handlers. ViewDidLoad draws the first snapshot. Each
 * incoming calibration is redrawn by ApplyCalibration and kept in _current. User moves are checked
 * against _current before being sent with UpdateIndex.
 */
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using Google.Android.Material.Slider;

internal class SliderScreen : HudViewControllerBase, IColorPickerView
{
    private CalibrationData _current;

    protected override int LayoutId => Resource.Layout.slider_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    private View Container { get; set; }

    [Bind(Resource.Id.value_slider)]
    private Slider ValueSlider { get; set; }

    [Bind(Resource.Id.value_label)]
    private TextView ValueLabel { get; set; }

    [Bind(Resource.Id.empty_label)]
    private TextView StatusLabel { get; set; }

    private PriceSession Session { get; set; }

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(84860);
        SetKeepScreenOn(true);
        // Stays null when there is no current session, and every later session access is guarded
        // by this null check.
        Session = (PriceSession)SettingsManager.Instance.CurrentSession;
        if (Session != null)
        {
            Session.CalibrationChanged += OnCalibrationChanged;
            Session.StateChanged += OnSessionStateChanged;
            Session.MessageReceived += OnSessionMessage;
        }
    }

    /// <summary>
    /// Removes exactly the handlers Init added, so the session stops calling into this screen once
    /// it is torn down.
    /// </summary>
    public override void DeInit()
    {
        if (Session != null)
        {
            Session.CalibrationChanged -= OnCalibrationChanged;
            Session.StateChanged -= OnSessionStateChanged;
            Session.MessageReceived -= OnSessionMessage;
        }
        SetKeepScreenOn(false);
        base.DeInit();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(Container, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // Set before ApplyCalibration, because ConfigureSlider uses StepSize to widen a
        // single-value range.
        ValueSlider.StepSize = 100f;
        if (Session != null)
        {
            ClearStatus();
            CalibrationData data = Session.GetSnapshot();
            ApplyCalibration(data);
            _current = data;
        }
        else
        {
            ValueSlider.Visibility = ViewStates.Gone;
            ShowUnavailable();
        }
        // The listener is added after the first ApplyCalibration, and OnSliderValueChanged reads
        // _current, which stays unset when there is no session.
        SliderExtensions.AddValueChangeListener(ValueSlider, this);
    }

    /// <summary>
    /// Redraws first and then replaces _current, so OnSliderValueChanged compares against the
    /// latest value and bounds.
    /// </summary>
    private void OnCalibrationChanged(object sender, CalibrationData data)
    {
        ApplyCalibration(data);
        _current = data;
    }

    private void OnSessionStateChanged(object sender, bool available)
    {
        if (available)
        {
            ClearStatus();
            return;
        }
        ShowUnavailable();
    }

    private void OnSessionMessage(object sender, string message)
    {
        ShowError(message);
    }

    private void ApplyCalibration(CalibrationData data)
    {
        // An Index of -1 means there is no mode bit to test, so the controls count as active;
        // otherwise the bit of Mode at Index decides.
        bool active = data.Index != -1
            ? EndianBitConverter.IsBitSet(data.Mode, data.Index)
            : true;
        // Major is the shown value; Minor and Revision are passed as the lower and upper bounds.
        ConfigureSlider(ValueSlider, data.Major, data.Minor, data.Revision);
        SetSliderActive(ValueSlider, active);
        ValueLabel.Text = data.Major.ToString();
        SetLabelActive(ValueLabel, active);
    }

    private void SetSliderActive(Slider slider, bool active)
    {
        slider.Activated = active;
    }

    private static void SetLabelActive(TextView label, bool active)
    {
        label.Activated = active;
    }

    /// <summary>
    /// Orders the bounds with NormalizeBounds and passes the value through ClampIndex before
    /// applying either to the slider.
    /// </summary>
    private static void ConfigureSlider(Slider slider, int value, int min, int max)
    {
        PriceSession.NormalizeBounds(ref min, ref max);
        value = PriceSession.ClampIndex(value, min, max);
        if (min == max)
        {
            slider.ValueFrom = min;
            // With min = max = 500 and a step of 100, the range becomes 500 to 600 with the value
            // at 500, and the slider is disabled.
            slider.ValueTo = max + slider.StepSize;
            slider.Value = value;
            slider.Enabled = false;
            return;
        }
        slider.ValueFrom = min;
        slider.ValueTo = max;
        slider.Value = value;
        slider.Enabled = true;
    }

    private void ClearStatus()
    {
        StatusLabel.Text = "";
    }

    private void ShowUnavailable()
    {
        StatusLabel.Text = StringTable.GetString(84905);
    }

    public void OnSliderValueChanged(Slider slider, float value, bool fromUser)
    {
        // Value changes set by ConfigureSlider arrive here with fromUser false, so they are not
        // sent back to the session.
        if (!fromUser)
        {
            return;
        }
        // The float is truncated toward zero before ClampIndex, using the bounds of the last
        // applied calibration.
        int requested = (int)value;
        int clamped = PriceSession.ClampIndex(requested, _current.Minor, _current.Revision);
        // A result equal to the current value sends no update.
        if (clamped == _current.Major)
        {
            return;
        }
        Session.UpdateIndex(clamped);
        // Updating Major here means a later move to the same value is not sent again.
        _current.Major = clamped;
        ValueLabel.Text = clamped.ToString();
    }
}
