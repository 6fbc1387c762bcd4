/*
 * Edits one dashboard gauge's settings and shows a live preview of the gauge above a tappable list
 * of its properties. ViewDidLoad resolves the gauge's parameter against the ECU log selections,
 * converts it to the user's units, then builds the list and the preview. Tapping a row opens a
 * picker, an input dialog or a sub-screen. Each edit writes straight into Gauge, then Refresh
 * redraws the preview and rebuilds the list. Fields param and convertedParam are shared state and
 * must be recomputed together whenever Gauge.ParamRef changes.
 */
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;
using DrareTo;

class GaugeSettingsController : SettingsPageBase
{
	public GaugeInstrument Gauge { get; set; }

	DashboardGaugeWidgetView gaugeView;
	ParamBlock[] paramBlocks;
	LogParam param, convertedParam;
	QuickListItem[] items;

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		gaugeView = new DashboardGaugeWidgetView(Activity)
		{
			LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
		};

		ButtonContainer.AddView(gaugeView);

		// paramBlocks is kept so the picker handler can look up a newly chosen parameter without
		// reloading the selections.
		paramBlocks = SettingsManager.Instance.GetEcuLogSelections();
		param = LogParamHelpers.FindParamInGroups(paramBlocks, Gauge.ParamRef);
		// Conversion depends on param, so these two lines must stay in this order.
		convertedParam = LogParamHelpers.ConvertParam(param, SettingsManager.Instance.Settings.Units);

		ReloadList();

		UpdateGaugeView();

		// Define the click event handler.
		ItemList.ItemClick += OnItemClick;
	}

	void ReloadList()
	{
		// Any unset value is shown as "--" rather than left blank.
		var paramName = Gauge.ParamRef?.Name ?? "--";
		var title = Gauge.Title ?? "--";
		var unit = Gauge.Unit ?? "--";
		var min = Gauge.Min.HasValue ? Gauge.Min.ToString() : "--";
		var max = Gauge.Max.HasValue ? Gauge.Max.ToString() : "--";
		var noOnwards = Gauge.ThresholdHigh.Value.HasValue ? Gauge.ThresholdHigh.Value.ToString() : "--";
		var rtcCloseToAfr = Gauge.ThresholdLow.Value.HasValue ? Gauge.ThresholdLow.Value.ToString() : "--";

		// The Tag strings, and the third argument of the threshold rows, are the exact texts
		// OnItemClick switches on, so renaming one without the other leaves that row inert.
		items = new QuickListItem[]
		{
			new QuickListSpacer(),
			new QuickListNameValue("Parameter", paramName) { Tag = "Parameter", },
			new QuickListHeader("Widget"),
			new QuickListNameValue("Title", title) { Tag = "Title", },
			new QuickListNameValue("Units", unit) { Tag = "Units", },
			new QuickListNameValue("Min", min) { Tag = "Min Input", },
			new QuickListNameValue("Max", max) { Tag = "Max Value", },
			new QuickListSwitch("Show Peak", Gauge.ShowPeak, (sender, args) => Gauge.ShowPeak = args),
			new QuickListText("Reset Peak Value", "Gauge Colors"),
			new QuickListHeader("Thresholds"),
			new QuickListNameValue("Overboost", noOnwards, "Value of parameter that causes red alert state"),
			new QuickListNameValue("RTC", rtcCloseToAfr, "How close to target value parameter must be for green tick"),
		};

		// A new adapter is created on every reload, so the list reflects the current Gauge values
		// after each Refresh.
		ItemList.Adapter = new QuickListAdapter(Activity, items);
	}

	void OnItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
	{
		// A row whose tag matches no case, such as a header or the switch, does nothing when
		// tapped.
		string paramName = (string)items[e.Position].Tag;
		switch (paramName)
		{
			case "Parameter":
				// Pick us a parameter to look at, please!
				var picker = new ParamPickerFragment()
				{
					Filter = ParamPickerFragment.ParamFilter.Analog,
				};

				if (param != null)
					picker.SelectedParam = new ParamReference(param);

				picker.ParamSelected += (source, selected) =>
				{
					// The chosen value is read from picker.SelectedParam, not from the event
					// argument.
					Gauge.ParamRef = picker.SelectedParam;
					// The lookup and conversion are redone so the preview's title, unit and range
					// follow the new parameter.
					param = LogParamHelpers.FindParamInGroups(paramBlocks, Gauge.ParamRef);
					convertedParam = LogParamHelpers.ConvertParam(param, SettingsManager.Instance.Settings.Units);
					Refresh();
				};

				NavigationController.PushViewController(picker, true);
				break;

			case "Title":
				ShowTextInputDialog("Set Title", Gauge.Title, SetTitle);
				break;

			case "Units":
				ShowTextInputDialog("Set Units", Gauge.Unit, SetUnit);
				break;

			case "Min Input":
				ShowNumberInputDialog("Set Min", Gauge.Min, SetMin);
				break;

			case "Max Value":
				ShowNumberInputDialog("Set Max", Gauge.Max, SetMax);
				break;

			case "Gauge Colors":
				var colorScreen = new ColorSettingsView()
				{
					DefaultTheme = Scheme,
					CustomTheme = Gauge.Colors,
				};
				NavigationController.PushViewController(colorScreen, true);
				break;

			case "Value of parameter that causes red alert state":
				ShowThresholdSettings("Overboost", Gauge.ThresholdHigh);
				break;

			case "How close to target value parameter must be for green tick":
				ShowThresholdSettings("RTC", Gauge.ThresholdLow);
				break;
		}
	}

	void Refresh()
	{
		UpdateGaugeView();
		ReloadList();
	}

	void UpdateGaugeView()
	{
		// The preview shows range.Nominal as a sample reading, with dial limits from Gauge when
		// set and otherwise from the parameter's default range.
		Estimate range = default;

		DashboardColors2.ApplyGaugeWidgetColors(gaugeView, Gauge.Colors, Scheme, CurrentTheme);

		gaugeView.NameLabel.Text = LogParamHelpers.GetDisplayTitle(Gauge, convertedParam);
		gaugeView.UnitLabel.Text = LogParamHelpers.GetDisplayUnit(Gauge, convertedParam);
		range = LogParamHelpers.GetDefaultRange(convertedParam);
		gaugeView.Min = LogParamHelpers.GetDialMin(Gauge, range);
		gaugeView.Max = LogParamHelpers.GetDialMax(Gauge, range);
		gaugeView.Value = range.Nominal;
		// With no resolved parameter, the value text falls back to range.Label.
		gaugeView.ValueLabel.Text = (convertedParam != null) ? convertedParam.GetDisplayString(range.Nominal) : range.Label;
	}

	void ShowThresholdSettings(string title, Threshold threshold)
	{
		// The Threshold object is passed by reference, so edits on that screen change the gauge
		// directly, and no Refresh happens here.
		var screen = new SettingsFragment
		{
			Setting = threshold,
			AccentColor = gaugeView.AlarmColor,
			SecondaryColor2 = gaugeView.WarmingUpColor,
		};
		NavigationController.PushViewController(screen, true);
	}

	void SetTitle(string title)
	{
		Gauge.Title = title;
		Refresh();
	}

	void SetUnit(string unit)
	{
		Gauge.Unit = unit;
		Refresh();
	}

	void SetMin(float? min)
	{
		// Null clears the override, so the dial falls back to the default range.
		Gauge.Min = min;
		Refresh();
	}

	void SetMax(float? max)
	{
		Gauge.Max = max;
		Refresh();
	}
}
