/*
 * Shows up to four sliders, one for each subkey of a KeyBlock taken from the current session
 * model, and sends the user's edits back to that model. Init subscribes to the model's value,
 * state and message events, and DeInit unsubscribes from them. ViewDidLoad collects the bound
 * sliders and labels into parallel arrays, and ApplyBlock and OnSliderChanged index those arrays
 * by subkey position. Sliders work in tenths: a decimal value is multiplied by 10 to get slider
 * units and divided by 10 when it is read back.
 */
using System;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using Google.Android.Material.Slider;

class SliderSettingsPage : HudViewControllerBase, IColorPickerView
{
    /// <summary>
    /// The block that was last applied. OnSliderChanged compares against it and writes new values
    /// into its Subkeys, so a repeated event with an unchanged value does nothing.
    /// </summary>
    KeyBlock currentBlock;
    Slider[] sliders;
    TextView[] valueLabels;

    protected override int LayoutId => Resource.Layout.slider_settings_page;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View ContentView { get; set; }

    [Bind(Resource.Id.slider_1)]
    Slider Slider1 { get; set; }

    [Bind(Resource.Id.slider_2)]
    Slider Slider2 { get; set; }

    [Bind(Resource.Id.slider_3)]
    Slider Slider3 { get; set; }

    [Bind(Resource.Id.slider_4)]
    Slider Slider4 { get; set; }

    [Bind(Resource.Id.slider_value_1)]
    TextView ValueLabel1 { get; set; }

    [Bind(Resource.Id.slider_value_2)]
    TextView ValueLabel2 { get; set; }

    [Bind(Resource.Id.slider_value_3)]
    TextView ValueLabel3 { get; set; }

    [Bind(Resource.Id.slider_value_4)]
    TextView ValueLabel4 { get; set; }

    [Bind(Resource.Id.empty_label)]
    TextView StatusText { get; set; }

    [Bind(Resource.Id.multi_value_hint)]
    View MultiValueHint { get; set; }

    ValueModel Model { get; set; }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(111805);
        SetKeepScreenOn(true);
        // If there is no session, Model stays null, and ViewDidLoad hides every slider and shows
        // the status message.
        Model = (ValueModel)SettingsManager.Instance.CurrentSession;

        if (Model != null)
        {
            Model.ValueChanged += OnValueChanged;
            Model.StateChanged += OnStateChanged;
            Model.MessageReceived += OnMessageReceived;
        }
    }

    public override void DeInit()
    {
        if (Model != null)
        {
            Model.ValueChanged -= OnValueChanged;
            Model.StateChanged -= OnStateChanged;
            Model.MessageReceived -= OnMessageReceived;
        }

        SetKeepScreenOn(false);
        base.DeInit();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        sliders = new[] { Slider1, Slider2, Slider3, Slider4 };
        valueLabels = new[] { ValueLabel1, ValueLabel2, ValueLabel3, ValueLabel4 };

        foreach (var slider in sliders)
        {
            // One slider step is 1 slider unit, which is 0.1 in model units because of the ×10
            // scaling.
            slider.StepSize = 1f;
            slider.SetLabelFormatter(new ScaledLabelFormatter());
        }

        if (Model != null)
        {
            ClearStatus();
            var block = Model.GetCurrent();
            ApplyBlock(block);
            currentBlock = block;
        }
        else
        {
            foreach (var slider in sliders)
            {
                slider.Visibility = ViewStates.Gone;
            }

            foreach (var label in valueLabels)
            {
                label.Visibility = ViewStates.Gone;
            }

            ShowStatusMessage();
        }

        foreach (var slider in sliders)
        {
            // The listener is added after the initial values are set. OnSliderValueChanged also
            // drops changes that do not come from the user, so values set by ApplyBlock are never
            // sent back to the model.
            SliderExtensions.AddValueChangeListener(slider, this);
        }
    }

    void OnValueChanged(object sender, KeyBlock block)
    {
        ApplyBlock(block);
        currentBlock = block;
    }

    void OnStateChanged(object sender, bool available)
    {
        if (available)
        {
            ClearStatus();
            return;
        }

        ShowStatusMessage();
    }

    void OnMessageReceived(object sender, string message)
    {
        ShowError(message);
    }

    /// <summary>
    /// Shows one slider and label for each subkey, up to four. Index -1 activates every shown
    /// slider; any other Index activates only that position. Example: 2 subkeys with Index 1 shows
    /// sliders 1 and 2, activates slider 2, and hides 3 and 4.
    /// </summary>
    void ApplyBlock(KeyBlock block)
    {
        var count = block.Subkeys.Length;

        for (var i = 0; i < 4; i++)
        {
            var slider = sliders[i];
            var label = valueLabels[i];
            var number = i + 1;
            var shown = number <= count;

            label.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;
            slider.Visibility = shown ? ViewStates.Visible : ViewStates.Gone;

            if (shown)
            {
                var active = i == block.Index || block.Index == -1;
                var range = block.Subkeys[i];
                ApplyRange(slider, range);
                SetSliderActive(slider, active);
                FormatLabel(label, number, count, range.Value);
                SetLabelActive(label, active);
            }
        }

        var hint = MultiValueHint;
        if (hint != null)
        {
            // The hint appears only when there are more than two subkeys.
            hint.Visibility = count > 2 ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    static void ApplyRange(Slider slider, ValueRange range)
    {
        ConfigureSlider(slider, range.Value, range.Min, range.Max);
    }

    /// <summary>
    /// A lone subkey uses a format string with just the value. Otherwise the format gets the
    /// 1-based number followed by the value.
    /// </summary>
    static void FormatLabel(TextView label, int number, int count, decimal value)
    {
        if (count == 1)
        {
            label.Text = string.Format(StringTable.GetString(111836), value);
            return;
        }

        label.Text = string.Format(StringTable.GetString(111815), number, value);
    }

    /// <summary>
    /// Clamps the value into [min, max], then scales by 10 and casts to int, which truncates.
    /// Example: min 0, max 5, value 6.3 clamps to 5, giving ValueFrom 0, ValueTo 50 and Value 50.
    /// </summary>
    static void ConfigureSlider(Slider slider, decimal value, decimal min, decimal max)
    {
        if (value < min)
        {
            value = min;
        }
        if (value > max)
        {
            value = max;
        }

        if (min < max)
        {
            slider.ValueFrom = (int)(min * 10);
            slider.ValueTo = (int)(max * 10);
            slider.Value = (int)(value * 10);
            slider.Enabled = true;
            return;
        }

        // A Material Slider needs ValueFrom below ValueTo. So when min is not below max, the
        // slider gets a one-step range pinned at its start and is disabled.
        slider.ValueFrom = (int)(min * 10);
        slider.ValueTo = slider.ValueFrom + slider.StepSize;
        slider.Value = slider.ValueFrom;
        slider.Enabled = false;
    }

    static void SetSliderActive(Slider slider, bool active)
    {
        slider.Activated = active;
    }

    static void SetLabelActive(TextView label, bool active)
    {
        label.Activated = active;
    }

    void ClearStatus()
    {
        StatusText.Text = "";
    }

    void ShowStatusMessage()
    {
        StatusText.Text = StringTable.GetString(111846);
    }

    void OnSliderChanged(int index, Slider slider)
    {
        // Converts slider units back to a model value, for example 37 becomes 3.7. Rounding to one
        // decimal removes float error before the equality check.
        var newValue = decimal.Round((decimal)(slider.Value / 10f), 1);
        if (newValue == currentBlock.Subkeys[index].Value)
        {
            return;
        }

        var number = index + 1;
        // The model takes the 1-based subkey number, not the array index.
        Model.SetValueAt(newValue, number);
        // Updating the local copy keeps the next comparison and the label in step with what was
        // sent.
        currentBlock.Subkeys[index].Value = newValue;
        FormatLabel(valueLabels[index], number, currentBlock.Subkeys.Length, currentBlock.Subkeys[index].Value);
    }

    public void OnSliderValueChanged(Slider slider, float value, bool fromUser)
    {
        // Changes made in code, such as those from ConfigureSlider, are ignored here.
        if (!fromUser)
        {
            return;
        }

        // Matches the slider by reference to its subkey index, 0 to 3.
        if (slider == Slider1)
        {
            OnSliderChanged(0, slider);
            return;
        }
        if (slider == Slider2)
        {
            OnSliderChanged(1, slider);
            return;
        }
        if (slider == Slider3)
        {
            OnSliderChanged(2, slider);
            return;
        }
        if (slider == Slider4)
        {
            OnSliderChanged(3, slider);
        }
    }

    public SliderSettingsPage()
    {
    }

    class ScaledLabelFormatter : Java.Lang.Object, ILabelFormatter
    {
        public string GetFormattedValue(float value)
        {
            // Divides by 10 so the slider's value bubble shows model units, for example 37 is
            // shown as 3.7. The format string comes from StringTable.
            value = value / 10;
            return value.ToString(StringTable.GetString(113440));
        }
    }
}
