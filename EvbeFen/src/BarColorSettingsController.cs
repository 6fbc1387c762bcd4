/*
 * Lets the user edit seven bar-instrument colors: a list shows each color's current value, and
 * tapping a row opens a color picker for that entry. Shown colors come from the custom theme
 * string if set, otherwise from the default theme string, with a built-in default from
 * ColorDefaults passed alongside. Picker changes are written back as strings into CustomTheme for
 * the tapped row. CustomTheme and DefaultTheme must be assigned before the view loads, because the
 * list is built then.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class BarColorSettingsController : HudViewControllerBase
{
	/// <summary>
	/// Index of the last tapped row, -1 until the first tap; the picker callback reads this field
	/// when it fires rather than a captured copy.
	/// </summary>
	int selectedItem = -1;

	protected override int LayoutId => Resource.Layout.list_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;

	[Bind(Resource.Id.item_list)]
	protected ListView ColorList { get; set; }
	public DashboardColors DefaultTheme { get; set; }
	public BarInstrumentColors CustomTheme { get; set; }


	public override void Init()
	{
		base.Init();
		Title = "";
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		SetListItems();

		InsetsExtensions.SetInsetsPadding(ColorList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		ColorList.ItemClick += (sender, e) =>
		{
			// Row positions 0 to 6 follow the item order in SetListItems, so both switches below
			// must keep that same order.
			selectedItem = e.Position;

			string colourString = null;
			// For a position outside 0 to 6, colourString stays null and colour stays black.
			Color colour = Color.Black;

			switch (selectedItem)
			{
				case 0: colourString = CustomTheme.NormalTitleText; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalTitleText) ?? ColorDefaults.NormalTitleText; break;
				case 1: colourString = CustomTheme.NormalValueText; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalValueText) ?? ColorDefaults.NormalValueText; break;
				case 2: colourString = CustomTheme.NormalUnitText; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalUnitText) ?? ColorDefaults.NormalUnitText; break;
				case 3: colourString = CustomTheme.NormalBarTrack; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalBarTrack) ?? ColorDefaults.NormalBarTrack; break;
				case 4: colourString = CustomTheme.NormalBarFill; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalBarFill) ?? ColorDefaults.NormalBarFill; break;
				case 5: colourString = CustomTheme.Alarm; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.Alarm) ?? ColorDefaults.Alarm; break;
				case 6: colourString = CustomTheme.WarmingUp; colour = DashboardColors2.ParseOptionalColor(DefaultTheme.WarmingUp) ?? ColorDefaults.WarmingUp; break;
			}

			// SelectedColor is the parsed custom value alone, while InitialColor is the default
			// theme color, falling back to ColorDefaults when that is missing.
			var editController = new ColorPickerScreen { SelectedColor = DashboardColors2.ParseOptionalColor(colourString), InitialColor = colour };
			editController.ColorChanged += (s, e2) =>
			{
				// The chosen color is turned back into a string so it can be stored in the custom
				// theme property for the tapped row.
				var str = DashboardColors2.FormatOptionalColor(e2);
				switch (selectedItem)
				{
					case 0: CustomTheme.NormalTitleText = str; break;
					case 1: CustomTheme.NormalValueText = str; break;
					case 2: CustomTheme.NormalUnitText = str; break;
					case 3: CustomTheme.NormalBarTrack = str; break;
					case 4: CustomTheme.NormalBarFill = str; break;
					case 5: CustomTheme.Alarm = str; break;
					case 6: CustomTheme.WarmingUp = str; break;
				}
			};
			NavigationController.PushViewController(editController, true);
		};
	}

	void SetListItems()
	{
		// Custom values take precedence over default theme values, row by row.
		var titleColour = CustomTheme.NormalTitleText ?? DefaultTheme.NormalTitleText;
		var valueColour = CustomTheme.NormalValueText ?? DefaultTheme.NormalValueText;
		var unitColour = CustomTheme.NormalUnitText ?? DefaultTheme.NormalUnitText;
		var trackColour = CustomTheme.NormalBarTrack ?? DefaultTheme.NormalBarTrack;
		var fillColour = CustomTheme.NormalBarFill ?? DefaultTheme.NormalBarFill;
		var alarmColour = CustomTheme.Alarm ?? DefaultTheme.Alarm;
		var warmUpColour = CustomTheme.WarmingUp ?? DefaultTheme.WarmingUp;

		// The array order here sets the positions matched by both switches in the click handler.
		ColorList.Adapter = new QuickListAdapter(Activity, new QuickListItem[]
		{
			new QuickListColor(StringTable.GetString(126835), DashboardColors2.ParseColor(titleColour, ColorDefaults.NormalTitleText), null),
			new QuickListColor(StringTable.GetString(126875), DashboardColors2.ParseColor(valueColour, ColorDefaults.NormalValueText), null),
			new QuickListColor(StringTable.GetString(126926), DashboardColors2.ParseColor(unitColour, ColorDefaults.NormalUnitText), null),
			new QuickListColor(StringTable.GetString(126945), DashboardColors2.ParseColor(trackColour, ColorDefaults.NormalBarTrack), null),
			new QuickListColor(StringTable.GetString(126215), DashboardColors2.ParseColor(fillColour, ColorDefaults.NormalBarFill), null),
			new QuickListColor(StringTable.GetString(126263), DashboardColors2.ParseColor(alarmColour, ColorDefaults.Alarm), null),
			new QuickListColor(StringTable.GetString(126365), DashboardColors2.ParseColor(warmUpColour, ColorDefaults.WarmingUp), null),
		});
	}
}
