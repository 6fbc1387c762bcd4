/*
 * Shows and edits a list of LED instrument colours: the first row is the title text colour, then a
 * header, then one row per entry in the shared ColourNames and ColourValues arrays. The four
 * static properties must be set before OnCreate, because refreshColourList reads LedColors and
 * DashboardColors without a null check. Tapping a row stores its position and opens
 * ColourPickerActivity. OnActivityResult uses that stored position to write the returned value
 * back to LedColors.NormalTitleText or into ColourValues, then rebuilds the list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using EvbeFen.XmlFiles;

using System.Collections.Generic;
using EvbeFen.Android;
using Android.Graphics;

[Activity(Label = "Colours")]
internal class LedColourListActivity : PresenterActivity
{
	private ListView ListView { get { return lvwList; } set { lvwList = value; } }

	/// <summary>
	/// These four are static and shared by every instance, so a recreated activity, after rotation
	/// for example, still sees the same data until OnDestroy clears it.
	/// </summary>
	public static XmlDashboardColors DashboardColors { get { return _oDashboardColors; } set { _oDashboardColors = value; } }

	public static XmlDashboardLedInstrumentColors LedColors { get { return _oLedColors; } set { _oLedColors = value; } }

	public static string[] ColourNames { get { return _saColourNames; } set { _saColourNames = value; } }

	public static string[] ColourValues { get { return _saColourValues; } set { _saColourValues = value; } }

	private ListView lvwList;

	private QuickListAdapter adaColours;

	/// <summary>
	/// List position of the last tapped row. It is -1 on a fresh start and restored from the bundle
	/// otherwise, so a result that arrives after recreation is still applied to the right row.
	/// </summary>
	private int _iSelectedIndex;

	private static XmlDashboardColors _oDashboardColors;

	private static XmlDashboardLedInstrumentColors _oLedColors;

	private static string[] _saColourNames;

	private static string[] _saColourValues;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.ConfigDashboardColoursActivity);

		var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
		SetActionBar(toolbar);

		if (IsFreshStart)
		{
			_iSelectedIndex = -1;
		}
		else
		{
			_iSelectedIndex = savedInstanceState.GetInt("SelectedIndex");
		}

		ListView = FindViewById<ListView>(Resource.Id.configGeneralViewList);

		refreshColourList();

		ListView.ItemClick += lvwList_ItemClick;

		SetResult(Result.Ok);
	}

	protected override void OnDestroy()
	{
		if (IsFinishing)
		{
			// Cleared only when finishing, so the data survives a configuration change.
			DashboardColors = null;
			LedColors = null;
			ColourNames = null;
			ColourValues = null;
		}

		base.OnDestroy();
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);
		outState.PutInt("SelectedIndex", _iSelectedIndex);
	}

	protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	{
		// The target row comes from _iSelectedIndex; requestCode and resultCode are not checked.
		string sName = data.GetStringExtra(ResourceText.GetString(856058));

		if (_iSelectedIndex == 0)
		{
			LedColors.NormalTitleText = sName;
		}
		else
		{
			QuickListColor foeListColor = adaColours[_iSelectedIndex] as QuickListColor;

			if (foeListColor == null)
			{
				return;
			}

			// Tag holds the array index, not the list position. For example, list position 2
			// (after row 0 and the header at 1) has tag 0.
			int iColourIndex = (int)foeListColor.Tag;

			ColourValues[iColourIndex] = sName;
		}

		refreshColourList();
	}

	private void refreshColourList()
	{
		List<QuickListItem> foaItems = new List<QuickListItem>();

		// A null LED title colour falls back to the dashboard's title colour, and the theme hint
		// colour is passed to ToColor as the default.
		string sTitleText = LedColors.NormalTitleText;

		if (sTitleText == null)
		{
			sTitleText = DashboardColors.NormalTitleText;
		}

		Color foColour = HexColorConverter.ToColor(sTitleText, ThemeColors.HintTextColor);

		// Colour name.
		foaItems.Add(new QuickListColor("Colour Name", foColour, null));

		foaItems.Add(new QuickListHeader("Edit Colours"));

		if (ColourNames != null && ColourValues != null)
		{
			// Names and values are indexed in parallel, so ColourNames must be at least as long as
			// ColourValues.
			for (int i = 0; i < ColourValues.Length; i++)
			{
				var foeColour = HexColorConverter.ToColor(ColourValues[i], Color.Black);
				foaItems.Add(new QuickListColor(ColourNames[i], foeColour, i));
			}
		}
		else
		{
			foaItems.Add(new QuickListText("No Colour Names Found", null));
		}

		// The adapter is rebuilt on every call, so positions always match this layout.
		adaColours = new QuickListAdapter(this, foaItems.ToArray());
		ListView.Adapter = adaColours;
	}

	private void lvwList_ItemClick(object foh, Android.Widget.AdapterView.ItemClickEventArgs foi)
	{
		//If this item is the colour name, we don't have a number, and index 0.
		_iSelectedIndex = foi.Position;

		string sName;
		string sCurrentColourName;

		if (_iSelectedIndex == 0)
		{
			sName = LedColors.NormalTitleText;
			// Only the title row passes a current colour to the picker: the dashboard colour, or
			// the hint colour as hex if that is null. Other rows pass null.
			sCurrentColourName = DashboardColors.NormalTitleText;
			if (sCurrentColourName == null)
			{
				sCurrentColourName = HexColorConverter.ToRGBHex(ThemeColors.HintTextColor);
			}
		}
		else
		{
			// Get the list colour from where the user clicked.
			QuickListColor foeListColor = adaColours[_iSelectedIndex] as QuickListColor;

			if (foeListColor == null)
			{
				return;
			}

			// Tag will contain the index of this colour in the colour name array.
			int iColourIndex = (int)foeListColor.Tag;

			sName = ColourValues[iColourIndex];
			sCurrentColourName = null;
		}

		var foeColourListActivity = new Intent(this, typeof(ColourPickerActivity));

		foeColourListActivity.PutExtra(ResourceText.GetString(855604), sName);
		foeColourListActivity.PutExtra(ResourceText.GetString(855609), sCurrentColourName);
		StartActivityOnce(foeColourListActivity, 0);
	}
}
