/*
 * Shows a one-row list whose row displays a dashboard title text colour, taken from the static
 * DashboardTextColors set, else DashboardColors, else the theme hint colour. Tapping the row
 * records its position and opens ColourPickerActivity with the current value and its fallback. The
 * picked string is written back into DashboardTextColors and the list is rebuilt. Both static sets
 * must be assigned before launch, since LoadList reads them.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "Colours")]
internal class DigitalTextColourListActivity : PresenterActivity
{
	private ListView		dashColorList;
	private QuickListAdapter listAdapter;
	private int 			selectedIndex;

	public static EvbeFen.XmlFiles.XmlDashboardColors DashboardColors { get; set; }
	public static EvbeFen.XmlFiles.XmlDashboardTextDigInstrumentColors DashboardTextColors { get; set; }
	
	protected override void OnCreate (Bundle savedInstanceState)
	{
		base.OnCreate (savedInstanceState);
		if (IsLaunchRedirected)
			return;
		
		BaseBundle bb = savedInstanceState;
		if (!IsFreshStart)
		{
			// Restores the row saved in OnSaveInstanceState, so a picker result arriving after
			// recreation still updates the right field.
			selectedIndex = bb.GetInt ("idxDashColor");
		}
		else
		{
			// -1 means no row chosen yet.
			selectedIndex = -1;
		}


		SetContentView (Resource.Layout.LiveDashboardColors);
		
		DigitalTextColourListActivity activity = this;
		Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.myToolbar);
		activity.SetActionBar (toolbar);

		dashColorList = FindViewById<ListView>(Resource.Id.dashcolorList);

		dashColorList.ItemClick += OnItemClick;

		LoadList ();

		SetResult (Result.Ok);
	}
	
	protected override void OnDestroy()
	{
		// Only a real close clears the sets; a configuration change keeps them for the recreated
		// instance.
		if (IsFinishing)
		{
			// release the colour sets being edited
			DashboardColors = null;
			DashboardTextColors = null;
		}

		base.OnDestroy ();
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState (outState);
		outState.PutInt ("idxDashColor", selectedIndex);
	}

	protected override void OnActivityResult (int requestCode, [GeneratedEnum] Result resultCode, Intent data)
	{
		string str = data.GetStringExtra(ResourceText.GetString(856058));
		// Row 0 is the only row; any other index updates nothing but still rebuilds the list.
		if (selectedIndex == 0)
		{
			DashboardTextColors.NormalTitleText = str;
		}
		LoadList ();
	}
	
	private void LoadList()
	{
		Color color;
		string str = DashboardTextColors.NormalTitleText;
		// A null own colour inherits the dashboard-wide one.
		if (str == null)
		{
			str = DashboardColors.NormalTitleText;
		}
		color = HexColorConverter.ParseColour (str, ThemeColors.HintTextColor);
		QuickListItem[] quickItems = new QuickListItem[]
		{
			new QuickListColor("Color", color, null)
		};
		listAdapter = new QuickListAdapter(this, quickItems);
		dashColorList.Adapter = listAdapter;
	}

	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		string normal = null;
		string disabled = null;
		selectedIndex = e.Position;
		if (selectedIndex == 0)
		{
			normal = DashboardTextColors.NormalTitleText;
			// The second extra carries the same fallback chain LoadList uses, as a hex string.
			string disabledTitleText = DashboardColors.NormalTitleText;
			if (disabledTitleText == null)
			{
				disabledTitleText = HexColorConverter.ToHexString (ThemeColors.HintTextColor);
			}
			disabled = disabledTitleText;
		}
		Intent intent = new Intent (this, typeof(ColourPickerActivity));
		intent.PutExtra(ResourceText.GetString(855604), normal);
		intent.PutExtra(ResourceText.GetString(855609), disabled);
		StartActivityOnce (intent, 0);
	}
}
