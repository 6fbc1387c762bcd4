/*
 * Shows a calibration screen: one main slider for an integer selection and up to four sliders for
 * decimal values that are held in tenths. Init subscribes to the current session's events, and
 * DeInit removes them. ViewDidLoad fills the controls from a session snapshot, or hides them when
 * there is no session. Later calibration events redraw the page through ApplyData and replace the
 * cached _data. When the user moves a slider, the clamped value goes to the session and into
 * _data.
 */
using System;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Slider;
using EvbeFen.Android.Viewtiful;

/// <summary>
/// Tuning page with a main selector slider and up to four value sliders
/// </summary>
internal class TuningPage : HudViewControllerBase, IColorPickerView
{
	protected override int LayoutId => Resource.Layout.tuning_page;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	private CalibrationData _data;
	private Slider[] _sliders;
	private TextView[] _labels;

	[Bind(Resource.Id.content_view)] private View PadShadow { get; set; }
	[Bind(Resource.Id.main_slider)] private Slider MainSlider { get; set; }
	[Bind(Resource.Id.main_value_label)] private TextView MainLabel { get; set; }
	[Bind(Resource.Id.slider_1)] private Slider Slider1 { get; set; }
	[Bind(Resource.Id.slider_2)] private Slider Slider2 { get; set; }
	[Bind(Resource.Id.slider_3)] private Slider Slider3 { get; set; }
	[Bind(Resource.Id.slider_4)] private Slider Slider4 { get; set; }
	[Bind(Resource.Id.slider_value_1)] private TextView Label1 { get; set; }
	[Bind(Resource.Id.slider_value_2)] private TextView Label2 { get; set; }
	[Bind(Resource.Id.slider_value_3)] private TextView Label3 { get; set; }
	[Bind(Resource.Id.slider_value_4)] private TextView Label4 { get; set; }
	[Bind(Resource.Id.empty_label)] private TextView EnabledText { get; set; }
	[Bind(Resource.Id.multi_value_hint)] private LinearLayout Separator { get; set; }

	private PriceSession Session { get; set; }

	/// <summary>
	/// Keeps the screen on while the page is active. The session's three event subscriptions are
	/// undone one for one in DeInit.
	/// </summary>
	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(84498);
		SetKeepScreenOn(true);
		Session = (PriceSession)(object)SettingsManager.Instance.CurrentSession;
		if (Session != null)
		{
			Session.CalibrationChanged += OnDataChanged;
			Session.StateChanged += OnStateChanged;
			Session.MessageReceived += OnMessageReceived;
		}
	}

	public override void DeInit()
	{
		if (Session != null)
		{
			Session.CalibrationChanged -= OnDataChanged;
			Session.StateChanged -= OnStateChanged;
			Session.MessageReceived -= OnMessageReceived;
		}

		SetKeepScreenOn(false);
		base.DeInit();
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(PadShadow, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);

		// The two arrays share an index, so slider i and label i always describe sample i.
		_sliders = new[] { Slider1, Slider2, Slider3, Slider4 };
		_labels = new[] { Label1, Label2, Label3, Label4 };

		// The main slider moves in steps of 100. The value sliders move in steps of 1, which is
		// one tenth of a displayed value.
		MainSlider.StepSize = 100f;
		foreach (var slider in _sliders)
		{
			slider.StepSize = 1f;
			slider.SetLabelFormatter(new LabelFormatter());
		}

		if (Session != null)
		{
			OnConnected();
			var snapshot = Session.GetSnapshot();
			// The controls are filled before the change listeners are attached below. The listener
			// also ignores changes that do not come from the user, so setting values in code never
			// sends an update to the session.
			ApplyData(snapshot);
			_data = snapshot;
		}
		else
		{
			MainLabel.Visibility = ViewStates.Gone;
			MainSlider.Visibility = ViewStates.Gone;
			foreach (var slider in _sliders)
			{
				slider.Visibility = ViewStates.Gone;
			}

			foreach (var label in _labels)
			{
				label.Visibility = ViewStates.Gone;
			}

			OnDisconnected();
		}

		SliderExtensions.AddValueChangeListener(MainSlider, this);
		foreach (var slider in _sliders)
		{
			SliderExtensions.AddValueChangeListener(slider, this);
		}
	}

	private void OnDataChanged(object sender, CalibrationData data)
	{
		ApplyData(data);
		_data = data;
	}

	private void OnStateChanged(object sender, bool connected)
	{
		if (connected)
		{
			OnConnected();
			return;
		}

		OnDisconnected();
	}

	private void OnMessageReceived(object sender, string message)
	{
		ShowError(message);
	}

	/// <summary>
	/// Applies the received data to the sliders and labels
	/// </summary>
	/// <param name="data">Data</param>
	private void ApplyData(CalibrationData data)
	{
		// Sets up the main slider and label, then one slider per sample. Sliders beyond
		// Samples.Length are hidden, so with two samples Slider3 and Slider4 stay Gone. Only the
		// slider whose position equals data.Index is marked activated.
		var active = EndianBitConverter.IsActive(data.Mode, data.Index);
		SetupSlider(MainSlider, data.Major, data.Minor, data.Revision);
		ShowMajor(data.Major);
		SetActivated(MainSlider, active);
		SetActivated(MainLabel, active);

		var count = data.Samples.Length;
		for (var i = 0; i < _sliders.Length; i++)
		{
			var number = 1 + i;
			var slider = _sliders[i];
			var label = _labels[i];
			if (number > count)
			{
				slider.Visibility = ViewStates.Gone;
				label.Visibility = ViewStates.Gone;
				continue;
			}

			var selected = i == data.Index;
			slider.Visibility = ViewStates.Visible;
			var value = data.Samples[i];
			var min = data.Offsets[i];
			var max = data.Gains[i];
			SetupSlider(slider, value, min, max);
			SetActivated(slider, selected);
			label.Visibility = ViewStates.Visible;
			UpdateLabel(number, count, data.Samples[i]);
			SetActivated(label, selected);
		}

		if (Separator != null)
		{
			// The hint row appears only when there are three or four samples.
			Separator.Visibility = count > 2 ? ViewStates.Visible : ViewStates.Gone;
		}
	}

	private static void SetActivated(Slider slider, bool activated)
	{
		slider.Activated = activated;
	}

	private static void SetActivated(TextView label, bool activated)
	{
		label.Activated = activated;
	}

	/// <summary>
	/// Sets up a slider for an integer value
	/// </summary>
	private static void SetupSlider(Slider slider, int value, int min, int max)
	{
		// The slider is enabled only when the bounds still span a range after they are normalized.
		PriceSession.NormalizeBounds(ref min, ref max);
		value = PriceSession.ClampIndex(value, min, max);
		if (min < max)
		{
			slider.ValueFrom = min;
			slider.ValueTo = max;
			slider.Value = value;
			slider.Enabled = true;
			return;
		}

		// A Material slider needs ValueFrom below ValueTo, so an empty range becomes one step wide
		// and the slider is disabled. For the main slider, with both bounds at 5, that gives 5 to
		// 105.
		slider.ValueFrom = min;
		slider.ValueTo = slider.ValueFrom + slider.StepSize;
		slider.Value = value;
		slider.Enabled = false;
	}

	/// <summary>
	/// Sets up a slider for a decimal value shown in tenths
	/// </summary>
	private static void SetupSlider(Slider slider, decimal value, decimal min, decimal max)
	{
		// Clamps the value and scales everything by 10. With min 1.5, max 4.0 and value 5, the
		// value is clamped to 4.0, which gives ValueFrom 15, ValueTo 40 and Value 40.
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
			slider.ValueFrom = (int)(min * 10m);
			slider.ValueTo = (int)(max * 10m);
			slider.Value = (int)(value * 10m);
			slider.Enabled = true;
			return;
		}

		// When the range is empty, for example min and max both 2.0, the slider spans 20 to 21,
		// sits at 20 and is disabled.
		slider.ValueFrom = (int)(min * 10m);
		slider.ValueTo = slider.ValueFrom + slider.StepSize;
		slider.Value = slider.ValueFrom;
		slider.Enabled = false;
	}

	private void ShowMajor(int value)
	{
		MainLabel.Text = string.Format(StringTable.GetString(84605), value);
	}

	private void UpdateLabel(int number, int count, decimal value)
	{
		// A single sample gets an unnumbered label. Otherwise the label includes its 1-based
		// position.
		if (count == 1)
		{
			_labels[number - 1].Text = string.Format(StringTable.GetString(84614), value);
			return;
		}

		_labels[number - 1].Text = string.Format(StringTable.GetString(84700), number, value);
	}

	private void OnConnected()
	{
		EnabledText.Text = "";
	}

	private void OnDisconnected()
	{
		EnabledText.Text = StringTable.GetString(84422);
	}

	/// <summary>
	/// Converts the slider position back from tenths, so 27 becomes 2.7, and clamps it to the
	/// sample's bounds. Nothing is sent when the clamped value equals the cached sample. Otherwise
	/// the session is updated, then the cache and the label.
	/// </summary>
	private void OnValueSliderChanged(int index, Slider slider)
	{
		var min = _data.Offsets[index];
		var max = _data.Gains[index];
		var value = (decimal)(slider.Value / 10f);
		var clamped = PriceSession.ClampPrice(value, min, max);
		if (clamped == _data.Samples[index])
		{
			return;
		}

		Session.UpdatePrice(clamped, index);
		_data.Samples[index] = clamped;
		UpdateLabel(1 + index, _data.Samples.Length, clamped);
	}

	private void OnMainSliderChanged(Slider slider)
	{
		// Works the same way as the value sliders, but with integers: Minor and Revision are the
		// bounds, and Major is the cached value.
		var min = _data.Minor;
		var max = _data.Revision;
		var value = (int)slider.Value;
		var clamped = PriceSession.ClampIndex(value, min, max);
		if (clamped == _data.Major)
		{
			return;
		}

		Session.UpdateIndex(clamped);
		_data.Major = clamped;
		ShowMajor(clamped);
	}

	public void OnSliderValueChanged(Slider slider, float value, bool fromUser)
	{
		// Changes made in code, such as those from ApplyData, are ignored here.
		if (!fromUser)
		{
			return;
		}

		if (slider == MainSlider)
		{
			OnMainSliderChanged(slider);
			return;
		}

		if (slider == Slider1)
		{
			OnValueSliderChanged(0, slider);
			return;
		}

		if (slider == Slider2)
		{
			OnValueSliderChanged(1, slider);
			return;
		}

		if (slider == Slider3)
		{
			OnValueSliderChanged(2, slider);
			return;
		}

		if (slider == Slider4)
		{
			OnValueSliderChanged(3, slider);
		}
	}

	/// <summary>
	/// Label formatter showing slider values in tenths
	/// </summary>
	private class LabelFormatter : Java.Lang.Object, ILabelFormatter
	{
		/// <summary>
		/// Turns a slider position in tenths into a display value, so 27 becomes 2.7, and formats
		/// it with a format string from the string table.
		/// </summary>
		public string GetFormattedValue(float value)
		{
			value /= 10f;
			return value.ToString(StringTable.GetString(84459));
		}
	}
}
