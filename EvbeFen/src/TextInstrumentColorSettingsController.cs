/*
 * Lets the user pick custom colors for five instrument text roles: title, value, unit, alarm and
 * warming-up. ViewDidLoad builds one list row per role showing its effective color. A tap records
 * the row index and pushes a color picker. The picker's ColorChanged event then writes the chosen
 * color, as a string, into the CustomColors field for that same index. DefaultColors and
 * CustomColors must be assigned before the view loads, since AddItems reads both.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class TextInstrumentColorSettingsController : HudViewControllerBase
{
	[Bind (Resource.Id.item_list)]
	protected ListView ItemList {
		get;
		set;
	}

	protected override int LayoutId {
		get { return Resource.Layout.list_screen; }
	}
	protected override int ToolbarId {
		get { return Resource.Id.screen_toolbar; }
	}
	public DashboardColors DefaultColors {
		get;
		set;
	}
	public TextColors CustomColors {
		get;
		set;
	}

	public override void Init ()
	{
		base.Init ();

		Title = StringTable.GetString (129566);
	}
	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		ItemList.ItemClick += OnItemClick;
		AddItems ();
		InsetsExtensions.SetInsetsPadding (ItemList, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
	}
	/// <summary>
	/// Each role uses the custom string when it is set, else the default palette string, and
	/// ParseColor also gets a built-in ColorDefaults value as its second argument. The row order
	/// here fixes the indices 0 to 4 that OnItemClick and OnColorChanged switch on, so reordering
	/// rows means reordering both switches too.
	/// </summary>
	void AddItems()
	{
		Color normalTitle = 
			DashboardColors2.ParseColor (CustomColors.NormalTitleText ?? DefaultColors.NormalTitleText, ColorDefaults.TitleText);
		Color normalValue = 
			DashboardColors2.ParseColor (CustomColors.NormalValueText ?? DefaultColors.NormalValueText, ColorDefaults.ValueText);
		Color normalUnit = 
			DashboardColors2.ParseColor (CustomColors.NormalUnitText ?? DefaultColors.NormalUnitText, ColorDefaults.UnitText);
		Color normalAlarm = 
			DashboardColors2.ParseColor (CustomColors.Alarm ?? DefaultColors.Alarm, ColorDefaults.Alarm);
		Color normalWarming = 
			DashboardColors2.ParseColor (CustomColors.WarmingUp ?? DefaultColors.WarmingUp, ColorDefaults.WarmingUp);

		var items = new QuickListItem [] { 
			new QuickListColor(StringTable.GetString (129540),normalTitle,null),
			new QuickListColor(StringTable.GetString (129717),normalValue,null),
			new QuickListColor(StringTable.GetString (129435),normalUnit,null),
			new QuickListColor(StringTable.GetString (129467),normalAlarm,null),
			new QuickListColor(StringTable.GetString (129461),normalWarming,null)
		};
		ItemList.Adapter = new QuickListAdapter (Activity,items);
	}

	/// <summary>
	/// Row of the last tapped item, shared by OnItemClick and OnColorChanged. While it is -1 or
	/// outside 0 to 4, picked colors are not stored.
	/// </summary>
	int mNormalPublicTextColorIndex = -1;
	void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		mNormalPublicTextColorIndex = e.Position;

		string text = null;
		Color color = Color.Black;
		switch (mNormalPublicTextColorIndex) {
		case 0:
			text = CustomColors.NormalTitleText;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.NormalTitleText) 
				?? ColorDefaults.TitleText;
			break;
		case 1:
			text = CustomColors.NormalValueText;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.NormalValueText) 
				?? ColorDefaults.ValueText;
			break;
		case 2:
			text = CustomColors.NormalUnitText;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.NormalUnitText) 
				?? ColorDefaults.UnitText;
			break;
		case 3:
			text = CustomColors.Alarm;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.Alarm) 
				?? ColorDefaults.Alarm;
			break;
		case 4:
			text = CustomColors.WarmingUp;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.WarmingUp) 
				?? ColorDefaults.WarmingUp;
			break;
		}

		// SelectedColor comes from the custom string only. InitialColor is the default-palette
		// color, or the built-in ColorDefaults color when ParseOptionalColor returns null for it,
		// so the custom value never feeds InitialColor.
		var viewController = new ColorPickerScreen {
			SelectedColor = DashboardColors2.ParseOptionalColor (text),
			InitialColor = color
		};

		viewController.ColorChanged += OnColorChanged;

		this.NavigationController.PushViewController(viewController,true);
	}
	/// <summary>
	/// Formats the picked color, which is nullable, back into a string and stores it in the
	/// CustomColors field that matches the row saved by OnItemClick.
	/// </summary>
	void OnColorChanged (object sender, Color? e)
	{
		var text = DashboardColors2.FormatOptionalColor (e);

		switch (mNormalPublicTextColorIndex) {
		case 0:
			CustomColors.NormalTitleText = text;
			break;
		case 1:
			CustomColors.NormalValueText = text;
			break;
		case 2:
			CustomColors.NormalUnitText = text;
			break;
		case 3:
			CustomColors.Alarm = text;
			break;
		case 4:
			CustomColors.WarmingUp = text;
			break;
		}
	}
}
