/*
 * A settings page for one text instrument: a live preview widget sits above a list showing its
 * source parameter, display name, unit, colours and high/low thresholds. ViewDidLoad builds the
 * preview, loads the ECU log selections, resolves the instrument's parameter reference in them and
 * converts it to the user's units, then fills the list and preview. A tapped row is matched by its
 * tag and opens a parameter picker, a text dialog or another settings page. The picker and dialog
 * callbacks write the new value onto the shared instrument and call UpdateAll, which refreshes the
 * preview and rebuilds the list.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;

using DrareTo;
using EvbeFen.Logging;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class ParameterSettingsController : SettingsPageBase
{
	/// <summary>
	/// Row models for the list, rebuilt by setupListView; didTapListView indexes this array by
	/// click position, so it must stay the array the adapter was built from.
	/// </summary>
	QuickListItem[] DetailsItems;
	DashboardTextWidgetView textwidget;
	/// <summary>
	/// Loaded once in ViewDidLoad and reused for every later parameter lookup.
	/// </summary>
	ParamBlock[] LogParams;
	/// <summary>
	/// The instrument's parameter as found in LogParams; the picker code allows for it being null.
	/// </summary>
	LogParam logParamRef;
	/// <summary>
	/// logParamRef converted to the user's unit setting; the preview labels and value are taken
	/// from it.
	/// </summary>
	LogParam logParamToPlot;

	TextInstrument dashwidget;

	/// <summary>
	/// The instrument being edited; it must be set before ViewDidLoad, which reads it straight
	/// away.
	/// </summary>
	public TextInstrument Parameter {
		get { return dashwidget; }
		set { dashwidget = value; }
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		textwidget = new DashboardTextWidgetView(Activity);
		// -1 is MATCH_PARENT, so the preview fills the button container in both directions.
		textwidget.LayoutParameters = new ViewGroup.LayoutParams(-1, -1);
		(ButtonContainer as ViewGroup).AddView(textwidget);

		LogParams = SettingsManager.Instance.GetEcuLogSelections();
		// Both lookups run again when another parameter is picked, so the preview follows it.
		logParamRef = LogParamHelpers.FindParamInGroups(LogParams, Parameter.ParamRef);
		logParamToPlot = LogParamHelpers.ConvertParam(logParamRef, SettingsManager.Instance.Settings.Units);

		setupListView();
		UpdateValues();

		(ItemList as AdapterView).ItemClick += didTapListView;
	}

	void setupListView()
	{
		// Each missing value falls back to a localized placeholder so that no row is blank.
		string nameRef = Parameter.ParamRef?.Name ?? DrareTo.Locale.GetText (Androidinator.Resource.String.none);
		string name = Parameter.Title ?? DrareTo.Locale.GetText (Androidinator.Resource.String.Unused);
		string units = Parameter.Unit ?? DrareTo.Locale.GetText (Androidinator.Resource.String.Unused);
		// The Threshold object itself is dereferenced; only its Value may be null.
		string threshHigh = Parameter.ThresholdHigh.Value != null ? Parameter.ThresholdHigh.Value.ToString() : DrareTo.Locale.GetText (Androidinator.Resource.String.none);
		string threshLow = Parameter.ThresholdLow.Value != null ? Parameter.ThresholdLow.Value.ToString() : DrareTo.Locale.GetText (Androidinator.Resource.String.none);

		// The last argument of each name/value row is its tag; didTapListView compares tags
		// against the same localized strings, so changing one here means changing it there too.
		DetailsItems = new QuickListItem[] {
			new QuickListSpacer (),
			new QuickListNameValue (DrareTo.Locale.GetText (Androidinator.Resource.String.Parameter), nameRef, DrareTo.Locale.GetText (Androidinator.Resource.String.Parameter)),
			new QuickListHeader (DrareTo.Locale.GetText (Androidinator.Resource.String.Display)),
			new QuickListNameValue (DrareTo.Locale.GetText (Androidinator.Resource.String.Name), name, DrareTo.Locale.GetText (Androidinator.Resource.String.Name)),
			new QuickListNameValue (DrareTo.Locale.GetText (Androidinator.Resource.String.Unit), units, DrareTo.Locale.GetText (Androidinator.Resource.String.Unit)),
			new QuickListText (DrareTo.Locale.GetText (Androidinator.Resource.String.Colours), DrareTo.Locale.GetText (Androidinator.Resource.String.ViewWidgetColoursAdvice)),
			new QuickListHeader (DrareTo.Locale.GetText (Androidinator.Resource.String.Thresholds)),
			new QuickListNameValue (DrareTo.Locale.GetText (Androidinator.Resource.String.High), threshHigh, DrareTo.Locale.GetText (Androidinator.Resource.String.ThresholdHigh)),
			new QuickListNameValue (DrareTo.Locale.GetText (Androidinator.Resource.String.Low), threshLow, DrareTo.Locale.GetText (Androidinator.Resource.String.ThresholdLow)),
		};

		(ItemList as AdapterView<IListAdapter>).Adapter = new QuickListAdapter (Activity, DetailsItems);

	}

	void didTapListView (object sender, AdapterView.ItemClickEventArgs e)
	{
		// Spacer and header rows carry no matching tag, so tapping them falls through every branch
		// and does nothing.
		string tag = (string)DetailsItems [e.Position].Tag;

		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.Parameter)) {

			// Only analog parameters are offered, and the current one is preselected when it was
			// found.
			ParamPickerFragment viewChoose = new ParamPickerFragment { Filter = ParamPickerFragment.ParamFilter.Analog };
			if (logParamRef != null) {
				viewChoose.SelectedParam = new ParamReference (logParamRef);
			}
			viewChoose.ParamSelected += delegate(object sender2, ParamReference e2) 
				{
					// Picking a parameter repeats the ViewDidLoad lookup and conversion so the
					// preview follows the new choice.
					this.Parameter.ParamRef = viewChoose.SelectedParam;
					logParamRef = LogParamHelpers.FindParamInGroups(LogParams, Parameter.ParamRef);
					logParamToPlot = LogParamHelpers.ConvertParam(logParamRef, SettingsManager.Instance.Settings.Units);
					this.UpdateAll();
				};

			this.NavigationController.PushViewController (viewChoose, true);
			return;
		} 
			
		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.Name)) {
			// The dialog opens prefilled with the current title; the result replaces it and
			// refreshes the page.
			ShowTextInputDialog (DrareTo.Locale.GetText (Androidinator.Resource.String.ItemName), Parameter.Title, delegate(string arg) {
				this.Parameter.Title = arg;
				this.UpdateAll();
			});
			return;
		} 

		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.Unit)) {
			ShowTextInputDialog (DrareTo.Locale.GetText (Androidinator.Resource.String.ItemUnit), Parameter.Unit, delegate(string arg) {
				this.Parameter.Unit = arg;
				this.UpdateAll();
			});
			return;
		}

		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.ViewWidgetColoursAdvice)) {
			TextInstrumentColorSettingsController viewChoose = new TextInstrumentColorSettingsController();
			// The colour page receives the theme defaults alongside the instrument's own colour
			// object.
			viewChoose.DefaultColors = Scheme;
			viewChoose.CustomColors = Parameter.Colors;

			this.NavigationController.PushViewController (viewChoose, true);

			return;
		}

		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.ThresholdHigh)) {
			didTapChangeThreshold (DrareTo.Locale.GetText (Androidinator.Resource.String.High), Parameter.ThresholdHigh, delegate(Threshold args) {
				this.Parameter.ThresholdHigh = args;
				this.UpdateAll();
			});
			return;
		}

		if (tag == DrareTo.Locale.GetText (Androidinator.Resource.String.ThresholdLow)) {
			didTapChangeThreshold (DrareTo.Locale.GetText (Androidinator.Resource.String.Low), Parameter.ThresholdLow, delegate(Threshold args) {
				this.Parameter.ThresholdLow = args;
				this.UpdateAll();
			});
			return;
		}

	}

	void didTapChangeThreshold (string title, Threshold threshold, Action<Threshold> changed)
	{
		// The threshold editor receives the current Threshold and the preview's alarm and
		// warming-up colours as accents.
		SettingsFragment viewChoose = new SettingsFragment ();
		viewChoose.Setting = threshold;
		viewChoose.AccentColor = textwidget.AlarmColor;
		viewChoose.SecondaryColor2 = textwidget.WarmingUpColor;

		this.NavigationController.PushViewController (viewChoose, true);
	}

	/// <summary>
	/// Values are refreshed before the list is rebuilt; both read the same instrument fields.
	/// </summary>
	void UpdateAll()
	{
		UpdateValues ();
		setupListView ();
	}

	void UpdateValues() {
		Estimate options;
		DashboardColors2.ApplyTextWidgetColors (textwidget, Parameter.Colors, Scheme, CurrentTheme);

		textwidget.NameLabel.Text = LogParamHelpers.GetDisplayTitle (Parameter, logParamToPlot);
		textwidget.UnitLabel.Text = LogParamHelpers.GetDisplayUnit (Parameter, logParamToPlot);
		// The default range supplies the shown value: its Nominal formatted by the parameter, or
		// its Label when no parameter resolved.
		options = LogParamHelpers.GetDefaultRange (logParamToPlot);
		textwidget.ValueLabel.Text = logParamToPlot != null ? logParamToPlot.GetDisplayString (options.Nominal) : options.Label;
	}
}
