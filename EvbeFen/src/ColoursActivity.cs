/*
 * Lets the user view and change the colours of five text-instrument roles: title, value, unit,
 * alarm and warming-up. The caller sets the two static colour objects before launching, and
 * changes are written in place into TextInstrumentColors. Each row shows the instrument's own
 * colour, else the dashboard colour, else a theme colour. Tapping a row records its index and
 * opens ColourPickerActivity. When the picker returns, its result is stored into the field for
 * that index and the list is rebuilt.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;

[Activity(Label = "Colours")]
internal class ColoursActivity : PresenterActivity
{
	private ListView ColoursList { get; set; }
	private QuickListAdapter adapter;
	/// <summary>
	/// Row last tapped, or -1 before any tap. Both switches map rows 0–4 to fields in the same
	/// order as the items built in RefreshList, so all three must stay aligned.
	/// </summary>
	private int selectedIndex;

	#region Data Passed between Activities
	/// <summary>
	/// Static so the launching code can hand these objects over before the activity starts.
	/// </summary>
	public static XmlDashboardColors DashboardColors { get; set; }
	public static XmlDashboardTextInstrumentColors TextInstrumentColors { get; set; }

	#endregion

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.Colours);

		var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
		SetActionBar(toolbar);

		if (IsFreshStart)
		{
			// On a fresh start no row has been chosen, so a returning result matches no case and
			// changes nothing.
			selectedIndex = -1;
		}
		else
		{
			selectedIndex = savedInstanceState.GetInt(ResourceText.GetString(866213));
		}

		ColoursList = FindViewById<ListView>(Resource.Id.list);
		RefreshList();
		ColoursList.ItemClick += OnItemClick;
		SetResult(Result.Ok);
	}

	protected override void OnDestroy()
	{
		// Only a finishing activity drops the shared objects; a recreated one needs them again in
		// RefreshList.
		if (IsFinishing)
		{
			DashboardColors = null;
			TextInstrumentColors = null;
		}
		base.OnDestroy();
	}

	protected override void OnSaveInstanceState(Bundle outState)
	{
		base.OnSaveInstanceState(outState);
		outState.PutInt(ResourceText.GetString(866196), selectedIndex);
	}

	protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
	{
		// The picked text goes into the field of the row tapped before the picker opened; any
		// index outside 0–4 stores nothing, but the list is still rebuilt.
		string value = data.GetStringExtra(ResourceText.GetString(856058));

		switch (selectedIndex)
		{
			case 0:
				TextInstrumentColors.NormalTitleText = value;
				break;
			case 1:
				TextInstrumentColors.NormalValueText = value;
				break;
			case 2:
				TextInstrumentColors.NormalUnitText = value;
				break;
			case 3:
				TextInstrumentColors.Alarm = value;
				break;
			case 4:
				TextInstrumentColors.WarmingUp = value;
				break;
			default:
				break;
		}

		RefreshList();
	}

	/// <summary>
	/// Each colour falls back from the instrument value to the dashboard value, then to the theme
	/// colour passed to ToColor. For example, with both Alarm values null, the alarm row shows
	/// AccentColor. A new adapter replaces the old one on every call.
	/// </summary>
	private void RefreshList()
	{
		var normalTitleText = TextInstrumentColors.NormalTitleText ?? DashboardColors.NormalTitleText;
		var titleColor = HexColorConverter.ToColor(normalTitleText, ThemeColors.HintTextColor);

		var normalValueText = TextInstrumentColors.NormalValueText ?? DashboardColors.NormalValueText;
		var valueColor = HexColorConverter.ToColor(normalValueText, ThemeColors.PrimaryTextColor);

		var normalUnitText = TextInstrumentColors.NormalUnitText ?? DashboardColors.NormalUnitText;
		var unitColor = HexColorConverter.ToColor(normalUnitText, ThemeColors.SecondaryTextColor);

		var alarmText = TextInstrumentColors.Alarm ?? DashboardColors.Alarm;
		var alarmColor = HexColorConverter.ToColor(alarmText, ThemeColors.AccentColor);

		var warmingUpText = TextInstrumentColors.WarmingUp ?? DashboardColors.WarmingUp;
		var warmingUpColor = HexColorConverter.ToColor(warmingUpText, ThemeColors.LinkColor);

		var items = new QuickListItem[]
		{
			new QuickListColor(ResourceText.GetString(866173), titleColor, null),
			new QuickListColor(ResourceText.GetString(866159), valueColor, null),
			new QuickListColor(ResourceText.GetString(866129), unitColor, null),
			new QuickListColor(ResourceText.GetString(866112), alarmColor, null),
			new QuickListColor(ResourceText.GetString(866118), warmingUpColor, null)
		};

		adapter = new QuickListAdapter(this, items);
		ColoursList.Adapter = adapter;
	}

	private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		selectedIndex = e.Position;
		string initialText;
		string description;

		// initialText is only the instrument override and may be null, while description gives the
		// inherited dashboard value or theme colour as hex.
		switch (selectedIndex)
		{
			case 0:
				initialText = TextInstrumentColors.NormalTitleText;
				description = DashboardColors.NormalTitleText ?? HexColorConverter.ToHex(ThemeColors.HintTextColor);
				break;
			case 1:
				initialText = TextInstrumentColors.NormalValueText;
				description = DashboardColors.NormalValueText ?? HexColorConverter.ToHex(ThemeColors.PrimaryTextColor);
				break;
			case 2:
				initialText = TextInstrumentColors.NormalUnitText;
				description = DashboardColors.NormalUnitText ?? HexColorConverter.ToHex(ThemeColors.SecondaryTextColor);
				break;
			case 3:
				initialText = TextInstrumentColors.Alarm;
				description = DashboardColors.Alarm ?? HexColorConverter.ToHex(ThemeColors.AccentColor);
				break;
			case 4:
				initialText = TextInstrumentColors.WarmingUp;
				description = DashboardColors.WarmingUp ?? HexColorConverter.ToHex(ThemeColors.LinkColor);
				break;
			default:
				initialText = null;
				description = null;
				break;
		}
		var intent = new Intent(this, typeof(ColourPickerActivity));
		intent.PutExtra(ResourceText.GetString(866094), initialText);
		intent.PutExtra(ResourceText.GetString(866099), description);
		// The request code is 0; OnActivityResult routes the reply by selectedIndex.
		StartActivityOnce(intent, 0);
	}
}
