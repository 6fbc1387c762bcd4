/*
 * An Android screen that edits one bar instrument for a dashboard, showing a live preview bar
 * above a list of its settings. The instrument and the dashboard colours are handed in and out
 * through the static SharedInstrument and SharedColors properties, which must be set before the
 * activity starts. Tapping a list row either opens an input dialog or starts a child activity.
 * Results come back through OnActivityResult. Each accepted change is written into
 * SharedInstrument and followed by a redraw of the preview and the list.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;

[Android.App.Activity(Label = "Configure widget")]
class BarWidgetConfigActivity : InputDialogActivity
{
	/// <summary>
	/// Request codes that tell the child activities' results apart in OnActivityResult.
	/// </summary>
	const int CODE_PARAMETER = 0;
	const int CODE_THRESHOLD = 1;
	const int CODE_COLORS = 2;

	private QuickListItem[] modelListItems;
	private ListView modelListView;
	private DashboardBarWidgetView barView;
	private LogMessage[] logParams;
	private LogParam selectedParam;
	private LogParam displayParam;
	/// <summary>
	/// Threshold callback waiting for the ThresholdEditActivity result. A delegate cannot be saved
	/// in a Bundle, so only its title is saved, and OnCreate rebuilds the delegate from that title.
	/// </summary>
	private Action<XmlDashboardThreshold> popThresholdAction;
	private string popThresholdTitle;

	private ListView ListView { get { return modelListView; } set { modelListView = value; } }

	/// <summary>
	/// Both statics hold the objects being edited. OnCreate reads SharedInstrument.ParamRef, so it
	/// must be assigned before launch.
	/// </summary>
	public static XmlDashboardColors SharedColors { get; set; }

	public static XmlDashboardBarInstrument SharedInstrument { get; set; }

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// When the base class reports a redirected launch, no views are built and no handlers are
		// attached.
		if (IsLaunchRedirected)
			return;

		SetContentView (Resource.Layout.WidgetConfigDashboardBarInstrumentLayout);
		SetActionBar (FindViewById<Android.Widget.Toolbar> (Resource.Id.action_bar_main));

		ListView = FindViewById<ListView>(Resource.Id.list);

		barView = new DashboardBarWidgetView (this) { 
			LayoutParameters = new Android.Views.ViewGroup.LayoutParams (Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent)
		};

		// Only the vertical instrument subclass gives a vertical bar. Every other instrument type
		// is drawn horizontally.
		if (SharedInstrument is XmlDashboardVerticalBarInstrument)
			barView.BarOrientation = DashboardBarWidgetView.Orientation.Vertical;
		else
			barView.BarOrientation = DashboardBarWidgetView.Orientation.Horizontal;

		FindViewById<FrameLayout>(Resource.Id.floatingView).AddView(barView);

		logParams = LoggingPreferencesManager.Instance.GetLogParamSelections ();
		selectedParam = DashboardParamHelpers.FindLogParam (logParams, SharedInstrument.ParamRef);
		// displayParam is the selected parameter converted into the user's configured units. The
		// preview reads this copy, not selectedParam.
		displayParam = DashboardParamHelpers.ConvertLogParam (selectedParam, LoggingPreferencesManager.Instance.Settings.Units);

		PopulateList();
		UpdateWidget();

		// After recreation the pending threshold delegate is rebuilt from its saved title. These
		// lambdas must match the ones in ListView_ItemClick, and any other title leaves the action
		// null, so the returned result is dropped.
		if (savedInstanceState != null) {
			popThresholdTitle = savedInstanceState.GetString ("popThresholdTitle");
			if (popThresholdTitle == "Danger Value")
				popThresholdAction = (data) => { SharedInstrument.ThresholdHigh = data; RedrawWidget (); };
			else if (popThresholdTitle == "Warning Value")
				popThresholdAction = (data) => { SharedInstrument.ThresholdLow = data; RedrawWidget (); };
		}

		ListView.ItemClick += ListView_ItemClick;
	}

	protected override void OnSaveInstanceState (Bundle outState)
	{
		base.OnSaveInstanceState (outState);
		// Stores null when no threshold edit is pending.
		outState.PutString ("popThresholdTitle", popThresholdTitle);
	}

	protected override void OnDestroy()
	{
		// The statics are cleared only on a real finish. A configuration change also destroys the
		// activity, but the edits must survive it for the recreated instance.
		if (IsFinishing) 
		{
			// We're no longer editing
			SharedColors = null;
			SharedInstrument = null;
		}

		base.OnDestroy();
	}

	protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
	{
		switch (requestCode) 
		{
			case CODE_PARAMETER:
			{
				if (resultCode != Android.App.Result.Ok)
					break;

				// The parameter is re-resolved and converted the same way as in OnCreate before
				// the preview is redrawn.
				SharedInstrument.ParamRef = ParameterSelectActivity.ParseParamRef(data);

				selectedParam = DashboardParamHelpers.FindLogParam (logParams, SharedInstrument.ParamRef);
				displayParam = DashboardParamHelpers.ConvertLogParam (selectedParam, LoggingPreferencesManager.Instance.Settings.Units);
				RedrawWidget();
				break;
			}

			case CODE_THRESHOLD:
			{
				// The pending callback runs only on an Ok result. It is cleared in every case, so
				// a later result cannot reuse it.
				if (resultCode == Android.App.Result.Ok && popThresholdAction != null)
					popThresholdAction (ThresholdEditActivity.ReadThresholdFromIntent (data));

				popThresholdAction = null;
				popThresholdTitle = null;
				break;
			}

			case CODE_COLORS:
			{
				if (resultCode != Android.App.Result.Ok)
					break;

				// The colours activity edits the colour objects it was handed directly. The list
				// shows no colour values, so only the preview is refreshed.
				UpdateWidget();
				break; 
			}
		}
	}

	/// <summary>
	/// Rebuilds the whole list from SharedInstrument on every call. Resource text stands in for
	/// values that are null.
	/// </summary>
	private void PopulateList()
	{
		var items = new List<QuickListItem> ();

		items.Add (new QuickListSpacer ());
		items.Add (new QuickListNameValue ("Current Parameter", SharedInstrument.ParamRef?.Name ?? ResourceText.GetString (853121), ResourceText.GetString (853070)));
		items.Add (new QuickListHeader (ResourceText.GetString (853072)));
		items.Add (new QuickListNameValue ("Bar Title", SharedInstrument.Title ?? ResourceText.GetString (853126), ResourceText.GetString (853048)));
		items.Add (new QuickListNameValue ("Unit", SharedInstrument.Unit ?? ResourceText.GetString (853126), ResourceText.GetString (853100)));

		items.Add (new QuickListNameValue ("Minimum", SharedInstrument.Min != null ? SharedInstrument.Min.ToString() : ResourceText.GetString (853126), ResourceText.GetString (853096)));
		items.Add (new QuickListNameValue ("Maximum", SharedInstrument.Max != null ? SharedInstrument.Max.ToString() : ResourceText.GetString (853126), ResourceText.GetString (853084)));

		// The switch writes ShowPeak directly and triggers no redraw.
		items.Add (new QuickListSwitch ("Display Peak", SharedInstrument.ShowPeak, delegate (object sender, bool e) {
			SharedInstrument.ShowPeak = e;
		}, null));

		items.Add (new QuickListText ("Configure Colors", ResourceText.GetString (853024)));
		items.Add (new QuickListHeader (ResourceText.GetString (853017)));
		items.Add (new QuickListNameValue ("Danger Value", SharedInstrument.ThresholdHigh.Value != null ? SharedInstrument.ThresholdHigh.Value.ToString() : ResourceText.GetString (853121), ResourceText.GetString (853007)));
		items.Add (new QuickListNameValue ("Warning Value", SharedInstrument.ThresholdLow.Value != null ? SharedInstrument.ThresholdLow.Value.ToString() : ResourceText.GetString (853121), ResourceText.GetString (853489)));

		// The array is kept so that click positions index the same items the adapter shows. Spacer
		// and header rows take up positions too.
		modelListItems = items.ToArray();
		ListView.Adapter = new QuickListAdapter (this, modelListItems);
	}
		
	void ListView_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		// Rows are identified by their string Tag, which is compared with resource strings below,
		// not by their position.
		var tag = (string)modelListItems [e.Position].Tag;

		if (tag == ResourceText.GetString (853484)) {
			var intent = new Android.Content.Intent (this, typeof (ParameterSelectActivity));
			intent.PutExtra (ResourceText.GetString (853421), 1);
			// The current selection is passed only when a parameter was found for the instrument.
			if (selectedParam != null)
				ParameterSelectActivity.PutParamRefExtras (intent, new XmlLogParamRef (selectedParam));
			StartActivityOnce (intent, CODE_PARAMETER);
		}
		else if (tag == ResourceText.GetString (853478)) {
			// Each dialog callback stores the value and calls RedrawWidget, which rebuilds the
			// list so the row shows the new value.
			ShowTextInputDialog ("Title", SharedInstrument.Title, (data) => { SharedInstrument.Title = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853468)) {
			ShowTextInputDialog ("Units", SharedInstrument.Unit, (data) => { SharedInstrument.Unit = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853459)) {
			ShowNumberInputDialog ("Minimum value", SharedInstrument.Min, (data) => { SharedInstrument.Min = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853463)) {
			ShowNumberInputDialog ("Maximum range", SharedInstrument.Max, (data) => { SharedInstrument.Max = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853440)) {
			// These titles must match the ones OnCreate checks when it restores a pending
			// threshold edit.
			popThresholdListActivity ("Danger Value", SharedInstrument.ThresholdHigh, (data) => { SharedInstrument.ThresholdHigh = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853438)) {
			popThresholdListActivity ("Warning Value", SharedInstrument.ThresholdLow, (data) => { SharedInstrument.ThresholdLow = data; RedrawWidget (); });
		}
		else if (tag == ResourceText.GetString (853451)) {
			// BarColoursActivity gets the very objects being edited through its static properties.
			BarColoursActivity.DashboardColors = SharedColors;
			BarColoursActivity.BarInstrumentColors = SharedInstrument.Colors;
			StartActivityOnce (typeof (BarColoursActivity), CODE_COLORS);
		}
	}

	private void popThresholdListActivity (string title, XmlDashboardThreshold threshold, Action<XmlDashboardThreshold> callback)
	{
		// Instrument-specific colours take priority, and the dashboard colours fill in any that
		// are null.
		var alarm = SharedInstrument.Colors.Alarm ?? SharedColors.Alarm;
		var warmingUp = SharedInstrument.Colors.WarmingUp ?? SharedColors.WarmingUp;

		// The callback is stored because the edited threshold arrives later, in OnActivityResult.
		popThresholdAction = callback;
		popThresholdTitle = title;
		var intent = new Android.Content.Intent (this, typeof (ThresholdEditActivity));
		ThresholdEditActivity.PutStringExtras (alarm, warmingUp, intent);
		ThresholdEditActivity.WriteThresholdToIntent (threshold, intent);
		StartActivityOnce (intent, CODE_THRESHOLD);
	}

	/// <summary>
	/// Refreshes the preview first and then rebuilds the settings list.
	/// </summary>
	private void RedrawWidget()
	{
		UpdateWidget ();
		PopulateList ();
	}

	private void UpdateWidget()
	{
		// Merges the dashboard-wide colours with the instrument's own colours to get the preview
		// colours.
		barView.Colors = DashboardParamHelpers.MergeBarColors (SharedColors, SharedInstrument.Colors);
		barView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle (SharedInstrument, displayParam);
		barView.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit (SharedInstrument, displayParam);

		// The bar limits come from the instrument's settings together with the parameter's display
		// range. The preview then shows range.Step as its sample value, and when there is no
		// parameter the value label falls back to range.Label.
		var range = DashboardParamHelpers.GetDisplayRange (displayParam);
		barView.Min = DashboardParamHelpers.GetBarMin (SharedInstrument, range);
		barView.Max = DashboardParamHelpers.GetBarMax (SharedInstrument, range);
		barView.Value = range.Step;
		barView.ValueLabel.Text = displayParam != null ? displayParam.GetDisplayString (range.Step) : range.Label;
	}
}
