/*
 * An Android activity edits an LED dashboard instrument that is held in static shared fields,
 * which the launching code must set before start and which are cleared once the activity finishes.
 * It shows a live preview widget above a list of options. Tapping a row opens a parameter picker,
 * a title text dialog, or a colour list activity that gets its data through its own static fields.
 * Results come back through OnActivityResult, which redraws the preview and, after a new parameter
 * is chosen, resets the state colours and rebuilds the list.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrareTo;
using EvbeFen.Android;
using EvbeFen.Logging;
using Strings = LedWidgetStrings;
using EvbeFen.XmlFiles;

[Activity(Label = "Configure widget")]
class LedWidgetConfigActivity : InputDialogActivity
{
	/// <summary>
	/// These request codes must match the literal 0 and 1 passed to StartActivityOnce in
	/// OnListItemClick.
	/// </summary>
	const int RequestParameter = 0;
	const int RequestColours = 1;

	ListView ParameterList
	{
		get => parameterList;
		set => parameterList = value;
	}

	QuickListItem[] listItems;
	ListView                 parameterList;
	DashboardLedWidgetView   widgetView;
	LogMessage[]       logParams;
	DigitalLogParam          selectedParam;
	/// <summary>
	/// OnCreate dereferences SharedLedInstrument without a null check, so the launching code must
	/// assign it before starting the activity.
	/// </summary>
	static     XmlDashboardColors  sharedColors;
	static     XmlDashboardLedInstrument sharedLedInstrument;

	public static XmlDashboardColors SharedColors
	{
		get => sharedColors;
		set => sharedColors = value;
	}

	public static XmlDashboardLedInstrument SharedLedInstrument
	{
		get => sharedLedInstrument;
		set => sharedLedInstrument = value;
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// When the base reports a redirected launch, this returns before any view or field is set
		// up.
		if(IsLaunchRedirected)
			return;

		SetContentView(Resource.Layout.DashboardGenericWidget);
		SetActionBar(FindViewById<Toolbar>(Resource.Id.dashboardWidgetToolbar));

		ParameterList = FindViewById<ListView>(Resource.Id.parameterList);

		widgetView = new DashboardLedWidgetView(this)
		{
			LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)
		};

		((ViewGroup)FindViewById<FrameLayout>(Resource.Id.widgetFrameLayout)).AddView(widgetView);

		logParams = LoggingPreferencesManager.Instance.GetLogParamSelections();

		// The as cast leaves selectedParam null when the referenced parameter is not found or is
		// not digital, and the click handler checks for null before using it.
		selectedParam = DashboardParamHelpers.FindLogParam(logParams, SharedLedInstrument.ParamRef) as DigitalLogParam;
		PopulateList();
		UpdateWidget();

		ParameterList.ItemClick += OnListItemClick;
	}

	protected override void OnDestroy()
	{
		// The statics are cleared only when the activity is really finishing, so an instance
		// recreated after a configuration change still finds them.
		if(IsFinishing)
		{
			SharedColors = null;
			SharedLedInstrument = null;
		}

		base.OnDestroy();
	}

	protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
	{
		if (requestCode == RequestParameter) {
			if ((int) resultCode == (int) Result.Ok) {
				SharedLedInstrument.ParamRef = ParameterSelectActivity.ParseParamRef(data);
				selectedParam                = (DigitalLogParam)DashboardParamHelpers.FindLogParam(logParams, SharedLedInstrument.ParamRef);

				// A new parameter replaces all stored state colours with defaults, one per state
				// of that parameter.
				SharedLedInstrument.StateColors = CreateDefaultStateColors(selectedParam.States);

				RefreshAll();
			}

			return;
		}

		if(requestCode != RequestColours)
			return;

		if((int)resultCode != (int)Result.Ok)
			return;

		// The Colours row shows no value, so only the preview is redrawn and the list is left as
		// it is.
		UpdateWidget();
	}

	void PopulateList()
	{
		EvbeFen.XmlFiles.XmlLogParamRef paramRef = SharedLedInstrument.ParamRef;
		string paramName  = paramRef?.Name;

		if(paramName == null)
			paramName = Strings.NULL;

		string title = SharedLedInstrument.Title;

		if(title == null)
			title = Strings.NULL;

		var items = new List<QuickListItem>();

		items.Add(new QuickListSpacer());

		items.Add(new QuickListNameValue(Strings.PARAMETER,  paramName,   Strings.PARAMETER));
		items.Add(new QuickListHeader(Strings.ADDITIONAL_OPTIONS));

		items.Add(new	QuickListNameValue(Strings.TITLE, title, Strings.TITLE));
		items.Add(new	QuickListNameValue(Strings.COLOURS, string.Empty, Strings.COLOURS));
		items.Add(new	QuickListText(Strings.THRESHOLDS_HELP, Strings.THRESHOLDS_HELP_LINK));

		listItems = items.ToArray();

		ParameterList.Adapter = new	QuickListAdapter(this, listItems);
	}

	void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// Each name/value row's tag is its third constructor argument, and a click on a row whose
		// tag matches no case does nothing.
		string tag = (string)listItems[e.Position].Tag;

		switch(tag)
		{
			case "PARAMETER":
			{
				Intent intent = new Intent(this, 		typeof(ParameterSelectActivity));
				intent.PutExtra("ACTIVITY_MODE", 2);

				if(selectedParam != null)
				{
					XmlLogParamRef paramRef = new XmlLogParamRef(selectedParam);
					ParameterSelectActivity.PutParamRefExtras(intent, paramRef);
				}

				StartActivityOnce(intent, 0);
				break;
			}

			case "TITLE":
			{
				ShowTextInputDialog(Strings.TITLE, SharedLedInstrument.Title, OnTitleEntered);
				break;
			}

			case "COLOURS":
			{
				LedColourListActivity.DashboardColors  = SharedColors;
				LedColourListActivity.LedColors     = SharedLedInstrument.Colors;

				if(selectedParam != null)
				{
					{
						DigitalState[] states = selectedParam.States;

						string[] colours = states.Select(state => state.Name).ToArray();

						// If the state count no longer matches the stored colours, for example 3
						// states but 2 colours, the defaults are rebuilt so names and values line
						// up index by index.
						if(colours.Length != SharedLedInstrument.StateColors.Length)
							SharedLedInstrument.StateColors = CreateDefaultStateColors(selectedParam.States);

						LedColourListActivity.ColourNames = colours;
					}

					LedColourListActivity.ColourValues = SharedLedInstrument.StateColors;
				}

				StartActivityOnce(typeof(LedColourListActivity), 1);
				break;
			}
		}
	}

	void RefreshAll()
	{
		UpdateWidget();
		PopulateList();
	}

	void UpdateWidget()
	{
		{
			// The preview is always drawn at value 0.
			widgetView.Value = 0;
		}

		widgetView.Colors = DashboardParamHelpers.MergeLedColors(SharedColors, SharedLedInstrument.Colors);

		widgetView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(SharedLedInstrument, selectedParam);

		// Each stored hex string is converted with Color.Black passed as the fallback colour.
		widgetView.StateColors = SharedLedInstrument.StateColors.Select(colour => HexColorConverter.FromHex(colour, Color.Black)).ToArray();
	}

	string[] CreateDefaultStateColors(DigitalState[] states)
	{
		string backgroundHex = HexColorConverter.ToHex(ThemeColors.ControlBackground);
		string selectionHex  = HexColorConverter.ToHex(ThemeColors.SelectionColor);

		// The defaults come from the theme's control background and selection colours, which the
		// helper maps across the states.
		return DashboardParamHelpers.MapDigitalStateNames(states, backgroundHex, selectionHex);
	}

	void OnTitleEntered(string title)
	{
		SharedLedInstrument.Title = title;
		// RefreshAll updates the preview's name label and rebuilds the list, so the Title row
		// shows the new text.
		RefreshAll();
	}
}
