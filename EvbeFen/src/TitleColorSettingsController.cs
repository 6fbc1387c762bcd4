/*
 * Lets the user pick a custom title color, the only row in its list. The row shows the custom
 * title string when it is set, else the default one. A tap records the row and opens a color
 * picker, whose ColorChanged event stores the formatted choice in CustomColors.NormalTitleText.
 * DefaultColors and CustomColors must be assigned before the view loads.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class TitleColorSettingsController : HudViewControllerBase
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
	public TextDigColors CustomColors {
		get;
		set;
	}

	/// <summary>
	/// Row tapped last. Only 0 has a matching color, so any other value leaves text null and color
	/// black for the picker and discards its result.
	/// </summary>
	int mTitleColorIndex = -1;

	public override void Init ()
	{
		base.Init ();

		Title = StringTable.GetString (129494);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		ItemList.ItemClick += OnItemClick;
		AddItems ();

		InsetsExtensions.SetInsetsPadding (ItemList, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
	}

	void AddItems()
	{
		var titleText = CustomColors.NormalTitleText ?? DefaultColors.NormalTitleText;
		Color normalTitle = DashboardColors2.ParseColor (titleText,ColorDefaults.TitleText);

		var items = new QuickListItem [] { 
			new QuickListColor(StringTable.GetString (129046),normalTitle,null)
		};

		ItemList.Adapter = new QuickListAdapter (Activity,items);
	}

	void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		mTitleColorIndex = e.Position;

		string text = null;
		Color color = Color.Black;
		if (mTitleColorIndex == 0) {
			text = CustomColors.NormalTitleText;
			color = DashboardColors2.ParseOptionalColor (DefaultColors.NormalTitleText)
				??ColorDefaults.TitleText;
		}

		var viewController = new ColorPickerScreen {
			SelectedColor = DashboardColors2.ParseOptionalColor (text),
			InitialColor = color
		};
		viewController.ColorChanged += OnColorChanged;

		this.NavigationController.PushViewController(viewController,true);
	}
	/// <summary>
	/// Writes back only when the tapped row was 0.
	/// </summary>
	void OnColorChanged (object sender, Color? e)
	{
		var text = DashboardColors2.FormatOptionalColor (e);

		if (mTitleColorIndex == 0)
			CustomColors.NormalTitleText = text;
	}
}
