/*
 * Lets the user edit the start, stop and disabled colours of a start/stop button. The colours live
 * in static properties that the caller fills before launch and that are cleared once the activity
 * finishes. Tapping a row records its index and opens ColourPickerActivity with the current and
 * theme-default hex values. The picker's result is written back to the matching colour and the
 * list is rebuilt.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using System;

[Activity(Label = "Colours")]
internal class StartStopButtonColourListActivity : PresenterActivity
{
	private ListView m_lvColours;
	private QuickListAdapter _ColourAdapter;
	/// <summary>
	/// Row index: 0 is start, 1 is stop and 2 is disabled, matching the row order in BuildList. A
	/// value of -1 means no row has been picked yet.
	/// </summary>
	private int _SelectedColour;

	/// <summary>
	/// Static so the values outlive activity recreation; they are released only in OnDestroy when
	/// finishing.
	/// </summary>
	private static XmlDashboardColors m_Colours;
	private static XmlDashboardStartStopButtonColors m_StartStopButtonColors;

	private ListView _lvColours
	{
		get { return m_lvColours; }
		set { m_lvColours = value; }
	}

	public static XmlDashboardColors DashboardColors
	{
		get { return m_Colours; }
		set { m_Colours = value; }
	}

	public static XmlDashboardStartStopButtonColors StartStopButtonColors
	{
		get { return m_StartStopButtonColors; }
		set { m_StartStopButtonColors = value; }
	}

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
			return;

		SetContentView(Resource.Layout.QlDashboardColours);

		SetActionBar(FindViewById<Toolbar>(Resource.Id.ui_toolbar_microdash));

		// After recreation the saved index lets a picker result that arrives later still update
		// the right colour.
		if (IsFreshStart)
			_SelectedColour = -1;
		else
			_SelectedColour = savedInstanceState.GetInt("Temp");

		_lvColours = FindViewById<ListView>(Resource.Id.lvColours);
		BuildList();
		_lvColours.ItemClick += _lvColours_ItemClick;
		// Result is set to Ok up front, so the caller gets Ok however the screen is closed.
		SetResult(Result.Ok);
	}

	protected override void OnDestroy()
	{
		// Skipped on configuration changes so the recreated instance still has the colours.
		if (this.IsFinishing)
		{
			DashboardColors = null;
			StartStopButtonColors = null;
		}

		base.OnDestroy();
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);

		outState.PutInt("Temp", _SelectedColour);
	}

	protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	{
		String col = data.GetStringExtra(ResourceText.GetString(856058));
		// Any other index, such as -1, leaves the colours unchanged but still rebuilds the list.
		switch (_SelectedColour)
		{
			case 0:
				{
					StartStopButtonColors.StartColor = col;
					break;
				}
			case 1:
				{
					StartStopButtonColors.StopColor = col;
					break;
				}
			case 2:
				{
					StartStopButtonColors.DisabledColor = col;
					break;
				}
		}

		BuildList();
	}

	private void BuildList()
	{
		Color colStart;
		Color colStop;
		Color colDisabled;

		// Each theme colour here is the same one offered as the default to the picker in the click
		// handler.
		colStart = HexColorConverter.ConvertHex(StartStopButtonColors.StartColor, ThemeColors.ShadowColor);
		colStop = HexColorConverter.ConvertHex(StartStopButtonColors.StopColor, ThemeColors.OverlayColor);
		colDisabled = HexColorConverter.ConvertHex(StartStopButtonColors.DisabledColor, ThemeColors.DividerColor);

		// A fresh adapter is built each time so the rows show a changed colour.
		_lvColours.Adapter = _ColourAdapter = new QuickListAdapter(this, new QuickListItem[] {
				new QuickListColor("Start", colStart, null),
				new QuickListColor("Stop", colStop, null),
				new QuickListColor("Disabled", colDisabled, null)
			});
	}

	private void _lvColours_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The position doubles as the index OnActivityResult switches on.
		_SelectedColour = e.Position;

		String col = null;
		String defaultCol = null;
		switch (_SelectedColour)
		{
			case 0:
				{
					col = StartStopButtonColors.StartColor;
					defaultCol = HexColorConverter.ToHex(ThemeColors.ShadowColor);
					break;
				}
			case 1:
				{
					col = StartStopButtonColors.StopColor;
					defaultCol = HexColorConverter.ToHex(ThemeColors.OverlayColor);
					break;
				}
			case 2:
				{
					col = StartStopButtonColors.DisabledColor;
					defaultCol = HexColorConverter.ToHex(ThemeColors.DividerColor);
					break;
				}
		}

		var intent = new Intent(this, typeof(ColourPickerActivity));
		intent.PutExtra(ResourceText.GetString(855604), col);
		intent.PutExtra(ResourceText.GetString(855609), defaultCol);
		StartActivityOnce(intent, 0);
	}
}
