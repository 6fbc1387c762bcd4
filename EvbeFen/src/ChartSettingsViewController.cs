/*
 * Lets the user edit a dashboard chart instrument's settings while a preview chart shows synthetic
 * sine data. ViewDidLoad creates the preview, resolves the log parameters for the instrument, then
 * builds the settings list and draws the preview. Taps on the list are routed by each item's tag
 * to input dialogs or to pushed pages. Every edit writes straight into Settings and then calls
 * Refresh, which redraws the preview and rebuilds the list so its labels show the new values.
 * Settings must be assigned before ViewDidLoad, because it is read there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using DrareTo;

class ChartSettingsViewController : SettingsPageBase
{
	public DashboardChartInstrument Settings { get; set; }

	QuickListItem[] items;
	DashboardChartWidgetView chartView;
	ParamBlock[] paramBlocks;
	LogParam[] logParams;

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		chartView = new DashboardChartWidgetView(Activity)
		{
			LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
			FreezeOnTap = false
		};

		ButtonContainer.AddView(chartView);

		paramBlocks = SettingsManager.Instance.GetEcuLogSelections();
		// logParams is used later by UpdateChart, both for the fallback value range and for the
		// preview title.
		logParams = LogParamHelpers.ConvertParams(paramBlocks, Settings.Parameters, SettingsManager.Instance.Settings.Units);

		BuildList();

		UpdateChart();

		// The handler reads the items field, which the BuildList call above has already filled.
		ItemList.ItemClick += OnItemClick;
	}

	void BuildList()
	{
		var numChannels = Settings.Channels.Length;

		// A channel count of zero shows its own string instead of a formatted zero.
		string cstr = numChannels > 0 ? string.Format(StringTable.GetString(121240), numChannels) : StringTable.GetString(121181);

		// Title, Min and Max all show the same placeholder string when they are unset.
		string title = Settings.Title ?? StringTable.GetString(121308);
		string min = Settings.Min?.ToString() ?? StringTable.GetString(121308);
		string max = Settings.Max?.ToString() ?? StringTable.GetString(121308);

		string tspan = string.Format(StringTable.GetString(121286), Settings.TimeSpan);
		string thickness = GetLineThicknessLabel(Settings.LineThickness);

		var qlist = new List<QuickListItem>();

		qlist.Add(new QuickListSpacer());
		// The third argument pairs with the strings that OnItemClick compares each tapped item's
		// Tag against.
		qlist.Add(new QuickListNameValue(StringTable.GetString(121280), cstr, StringTable.GetString(121280)));
		qlist.Add(new QuickListHeader(StringTable.GetString(120852)));
		qlist.Add(new QuickListNameValue(StringTable.GetString(120858), title, StringTable.GetString(120858)));
		qlist.Add(new QuickListNameValue(StringTable.GetString(120887), min, StringTable.GetString(120876)));
		qlist.Add(new QuickListNameValue(StringTable.GetString(121301), max, StringTable.GetString(121290)));
		qlist.Add(new QuickListNameValue(StringTable.GetString(120872), tspan, StringTable.GetString(120926)));
		qlist.Add(new QuickListNameValue(StringTable.GetString(121335), thickness, StringTable.GetString(121320)));
		qlist.Add(new QuickListText(StringTable.GetString(120838), StringTable.GetString(120894)));

		items = qlist.ToArray();

		ItemList.Adapter = new QuickListAdapter(Activity, items);
	}

	void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The cast expects every tapped item's Tag to be a string. A tag that matches no branch
		// makes the tap do nothing.
		string tagstr = (string)items[e.Position].Tag;

		if (tagstr == StringTable.GetString(120926))
		{
			ShowTimeSpanDialog();
		}
		else if (tagstr == StringTable.GetString(120858))
		{
			ShowTextInputDialog(StringTable.GetString(122674), Settings.Title, OnTitleChanged);
		}
		else if (tagstr == StringTable.GetString(120876))
		{
			ShowNumberInputDialog(StringTable.GetString(122663), Settings.Min, OnMinChanged);
		}
		else if (tagstr == StringTable.GetString(121290))
		{
			ShowNumberInputDialog(StringTable.GetString(122711), Settings.Max, OnMaxChanged);
		}
		else if (tagstr == StringTable.GetString(121320))
		{
			ShowLineThicknessDialog();
		}
		else if (tagstr == StringTable.GetString(122681))
		{
			var colorsPage = new ChartColorsPage()
			{
				DefaultSettings = Scheme,
				OverrideSettings = Settings.Colors
			};

			NavigationController.PushViewController(colorsPage, true);
		}
		else if (tagstr == StringTable.GetString(121280))
		{
			var controller = new ChannelListPage()
			{
				Model = Settings
			};

			NavigationController.PushViewController(controller, true);
		}
	}

	void OnTitleChanged(string value)
	{
		Settings.Title = value;
		Refresh();
	}

	void OnMinChanged(float? value)
	{
		Settings.Min = value;
		Refresh();
	}

	void OnMaxChanged(float? value)
	{
		Settings.Max = value;
		Refresh();
	}

	void UpdateChart()
	{
		var ranges = LogParamHelpers.ToValueRanges(logParams);

		// The fallback range is the lowest Min and highest Max across all parameter ranges, or 0
		// to 100 when there are no ranges.
		float minval = ranges.Length > 0 ? ranges.Min(c => c.Min) : 0f;
		float maxval = ranges.Length > 0 ? ranges.Max(c => c.Max) : 100f;

		DashboardColors2.ApplyChartWidgetColors(chartView, Settings.Colors, Scheme, CurrentTheme);

		chartView.NameLabel.Text = LogParamHelpers.GetWidgetTitle(Settings, logParams);

		// Unset bounds reach the preview as NaN. The fallback range is only used to generate the
		// sample values below.
		chartView.Min = Settings.Min ?? float.NaN;
		chartView.Max = Settings.Max ?? float.NaN;

		chartView.TimeSpanX = TimeSpan.FromSeconds((double)Settings.TimeSpan);
		chartView.LineThickness = Settings.LineThickness;
		chartView.ClearChannels();

		for (int i = 0; i < Settings.Channels.Length; i++)
		{
			var c = Settings.Channels[i];
			chartView.AddChannel(DashboardColors2.ParseColor(c.Color, CurrentTheme.DefaultChartColor));
		}

		float min = Settings.Min ?? minval;
		float max = Settings.Max ?? maxval;

		// The midline and amplitude make the sine fill the range. For example, min 0 and max 100
		// give hheight 50 and amplitude 50, so values span exactly 0 to 100.
		float hheight = (max + min) / 2.0f;
		float amplitude = max - hheight;

		chartView.ClearValues();

		for (int k = 0; k < Settings.Channels.Length; k++)
		{
			// Each channel is phase-shifted by a further 0.2π, so the channels' lines do not lie
			// on top of each other.
			double fshift = 0.2 * Math.PI * k;

			for (int j = 0; j < 100; j++)
			{
				// The 100 samples cover one full period. Their timestamps are spread evenly across
				// TimeSpan: with TimeSpan 10, j = 50 lands at 5 s.
				double p = 2.0 * Math.PI * j / 100.0 + fshift;
				float val = (float)(hheight + amplitude * Math.Sin(p));

				var tspan = TimeSpan.FromSeconds((double)Settings.TimeSpan * (double)j / 100.0);

				chartView.UpdateValue(k, new Measurement { Value = val }, tspan);
			}
		}
	}

	void ShowTimeSpanDialog()
	{
		int[] possibleSpans = new int[]{
			5, 10, 15, 20, 25, 30
		};

		string[] spanStrings = possibleSpans.Select(v => string.Format(StringTable.GetString(122764), v)).ToArray();

		// This maps the current span to its position in possibleSpans. For example, 15 gives (15 /
		// 5) - 1 = 2.
		int spanIndex = (Settings.TimeSpan / 5) - 1;

		new Android.App.AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(122695))
			.SetSingleChoiceItems(spanStrings, spanIndex, (sender, args) =>
			{
				// args.Which indexes possibleSpans directly, because spanStrings was built from it
				// in the same order.
				Settings.TimeSpan = possibleSpans[args.Which];

				Refresh();

				((AlertDialog)sender).Dismiss();
			})
			.SetNegativeButton(StringTable.GetString(122749), (sender, args) => { })
			.Create().Show();
	}

	void ShowLineThicknessDialog()
	{
		int[] possibleOptions = new int[]{
			2, 4, 6
		};

		string[] strOptions = possibleOptions.Select(v => GetLineThicknessLabel(v)).ToArray();

		// The same mapping applies to thickness: 2 gives 0, 4 gives 1, and 6 gives 2.
		int index = (Settings.LineThickness / 2) - 1;

		new Android.App.AlertDialog.Builder(Activity)
			.SetTitle(StringTable.GetString(122742))
			.SetSingleChoiceItems(strOptions, index, (sender, args) =>
			{
				Settings.LineThickness = possibleOptions[args.Which];

				Refresh();

				((AlertDialog)sender).Dismiss();
			})
			.SetNegativeButton(StringTable.GetString(122727), (sender, args) => { })
			.Create().Show()
			;
	}

	static string GetLineThicknessLabel(int thickness)
	{
		switch (thickness)
		{
			case 2:
				return StringTable.GetString(122720);
			case 4:
				return StringTable.GetString(122779);
			case 6:
				return StringTable.GetString(122772);
			default:
				// Any thickness other than 2, 4 or 6 gets this label, both here and in BuildList.
				return StringTable.GetString(122766);
		}
	}

	void Refresh()
	{
		UpdateChart();

		// BuildList replaces both items and the adapter, so later taps index the fresh array.
		BuildList();
	}
}
