/*
 * Shows the settings for one dashboard file as a fixed list built from string-table text, with one
 * switch that writes the extended-PID logging flag into Settings. Settings and CurrentProfile must
 * be set before the view loads, because building the rows and handling clicks both read them. A
 * click compares the row's tag with two string-table entries to open either the color screen or
 * the background screen.
 */
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DashboardSettingsScreen : HudViewControllerBase
{
	protected override int LayoutId
	{
		get { return Resource.Layout.list_screen; }
	}

	protected override int ToolbarId
	{
		get { return Resource.Id.screen_toolbar; }
	}

	[Bind(Resource.Id.item_list)]
	ListView ListView { get; set; }

	public DashboardFile Settings { get; set; }

	public string CurrentProfile { get; set; }

	public override void Init ()
	{
		base.Init ();
		Title = "Settings";
	}

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();

		InsetsExtensions.SetInsetsPadding (ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		ListView.ItemClick += HandleItemClick;

		CreateAdapter ();
	}

	void CreateAdapter ()
	{
		var footer = StringTable.GetString (122814);

		// Row order matters, because HandleItemClick indexes this array by click position.
		quickListItems = new QuickListItem[]
		{
			new QuickListText (StringTable.GetString (122512), StringTable.GetString (122496)),
			new QuickListText (StringTable.GetString (122553), StringTable.GetString (122536)),
			new QuickListSpacer (),
			new QuickListSwitch ("Log extended PIDs", Settings.Logging.ShouldLogExtraParams, (s, o) => Settings.Logging.ShouldLogExtraParams = o, null),
			new QuickListFooter (footer),
		};

		ListView.Adapter = new QuickListAdapter (Activity, quickListItems);
	}

	void HandleItemClick (object sender, AdapterView.ItemClickEventArgs e)
	{
		var tag = (string)quickListItems [e.Position].Tag;

		// A tag matching neither entry does nothing.
		if (tag == StringTable.GetString (122565))
		{
			var colors = new ColorSettingsController ()
			{
				Theme2 = Settings.Colors,
			};
			NavigationController.PushViewController (colors, true);
			return;
		}
		if (tag == StringTable.GetString (122622))
		{
			// The background screen edits the same Settings object and uses the profile as its
			// storage key.
			var background = new BackgroundImageScreen ()
			{
				Settings = Settings,
				StorageKey = CurrentProfile,
			};
			NavigationController.PushViewController (background, true);
		}
	}

	QuickListItem[] quickListItems;
}
