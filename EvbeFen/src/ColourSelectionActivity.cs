/*
 * Lets the user pick three chart colours (title text, graph background and axes) as chart-specific
 * overrides of dashboard-wide colours held in two static properties. OnCreate builds a three-row
 * list of colour swatches. Tapping a row records its position and launches ColourPickerActivity
 * with that row's chart value and its fallback colour. When the picker returns, OnActivityResult
 * writes the chosen string into the matching chart property and rebuilds the list. The static
 * colour objects are shared with the launching code and are cleared only when this activity
 * finishes.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using DrareTo.Droid;

[Activity(
	Label = "Colours")]
internal class ColourSelectionActivity : PresenterActivity
{
	private ListView m_ListView;
	private QuickListAdapter m_QuickListAdapter;

	/// <summary>
	/// The launching code must set both before this activity starts, because DisplayTheList reads
	/// their properties directly.
	/// </summary>
	public static XmlDashboardColors DashboardColors { get; set; }
	public static XmlDashboardChartInstrumentColors DashboardChartColors { get; set; }

	private ListView m_ColoursListView
	{
		get => m_ListView;
		set => m_ListView = value;
	}

	/// <summary>
	/// Row index of the last tapped colour, or -1 before any tap. It is saved across recreation so
	/// that OnActivityResult still knows which property to update.
	/// </summary>
	private int m_LastListItemClicked;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.Screen_ColourChooser);

		Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
		SetActionBar(toolbar);

		if (IsFreshStart)
		{
			m_LastListItemClicked = -1;
		}
		else
		{
			m_LastListItemClicked = savedInstanceState.GetInt("m_LastListItemClicked");
		}

		m_ColoursListView = FindViewById<ListView>(Resource.Id.colourChooser_listView);

		DisplayTheList();

		m_ColoursListView.ItemClick += M_ColoursListView_ItemClick;

		// Reports Ok from creation on, whether or not any colour is later changed.
		SetResult(Result.Ok);
	}

	protected override void OnDestroy()
	{
		// Clearing only on finish keeps the shared colours alive when the activity is recreated
		// after a configuration change.
		if (IsFinishing)
		{
			DashboardColors = null;
			DashboardChartColors = null;
		}

		base.OnDestroy();
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);

		outState.PutInt("m_LastListItemClicked", m_LastListItemClicked);
	}

	protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	{
		string str = data.GetStringExtra(ResourceText.GetString(856058));

		// Positions match the row order built in DisplayTheList: 0 is title, 1 is background and 2
		// is axes, while -1 changes nothing.
		switch (m_LastListItemClicked)
		{
			case 0:
				DashboardChartColors.NormalTitleText = str;
				break;
			case 1:
				DashboardChartColors.ChartAreaBackground = str;
				break;
			case 2:
				DashboardChartColors.ChartAxes = str;
				break;
			default:
				break;
		}

		DisplayTheList();
	}

	private void DisplayTheList()
	{
		// Each swatch falls back from the chart value to the dashboard value, with a theme colour
		// passed as the converter's second argument. For example, a null chart axes value with
		// dashboard axes set shows the dashboard colour.
		string str1 = DashboardChartColors.NormalTitleText;

		if (str1 == null)
		{
			str1 = DashboardColors.NormalTitleText;
		}

		Android.Graphics.Color color1 = HexColorConverter.GetColour(str1, ThemeColors.HintTextColor);

		string str2 = DashboardChartColors.ChartAreaBackground;

		if (str2 == null)
		{
			str2 = DashboardColors.ChartAreaBackground;
		}

		Android.Graphics.Color color2 = HexColorConverter.GetColour(str2, ThemeColors.ContentBackground);

		string str3 = DashboardChartColors.ChartAxes ?? DashboardColors.ChartAxes;

		Android.Graphics.Color color3 = HexColorConverter.GetColour(str3, ThemeColors.DisabledTextColor);

		m_QuickListAdapter = new QuickListAdapter(this, new QuickListItem[3]
		{
		  new QuickListColor("Title Text Color", color1),
		  new QuickListColor("Graph Background Color", color2),
		  new QuickListColor("Axis Color", color3)
		});

		m_ColoursListView.Adapter = m_QuickListAdapter;
	}

	private void M_ColoursListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		int position = e.Position;

		m_LastListItemClicked = position;

		// initialColour stays null when the chart has no value of its own, while overrideColour
		// falls back to the dashboard value or the theme colour's hex string.
		string initialColour = null;
		string overrideColour = null;
		int num1 = position;

		switch (num1)
		{
			case 0:
				initialColour = DashboardChartColors.NormalTitleText;
				overrideColour = DashboardColors.NormalTitleText ?? HexColorConverter.ToHexString(ThemeColors.HintTextColor);
				break;
			case 1:
				initialColour = DashboardChartColors.ChartAreaBackground;
				overrideColour = DashboardColors.ChartAreaBackground ?? HexColorConverter.ToHexString(ThemeColors.ContentBackground);
				break;
			case 2:
				initialColour = DashboardChartColors.ChartAxes;
				overrideColour = DashboardColors.ChartAxes ?? HexColorConverter.ToHexString(ThemeColors.DisabledTextColor);
				break;
		}

		Intent result = new Intent(this, typeof(ColourPickerActivity));

		result.PutExtra(ResourceText.GetString(855604), initialColour);
		result.PutExtra(ResourceText.GetString(855609), overrideColour);

		// Request code 0 is used, but OnActivityResult ignores it and relies on
		// m_LastListItemClicked instead.
		StartActivityOnce(result, 0);
	}
}
