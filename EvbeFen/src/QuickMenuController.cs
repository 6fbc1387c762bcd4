/*
 * Shows a list of five text entries when a session exists, or an empty label otherwise, and opens
 * a screen for the tapped entry. ViewDidLoad fills the list through UpdateMenu and then hooks the
 * click handler. The handler reads the tapped entry's tag from the same Items array the adapter
 * was built from, so the array and the list must stay in the same order.
 */
using Android.Views;
using Android.Widget;

using Viewtiful = EvbeFen.Android.Viewtiful;
using UiLists = EvbeFen.Android;

class QuickMenuController : HudViewControllerBase
{
	/// <summary>
	/// Stays null until UpdateMenu runs, which happens only when a session is present at load.
	/// </summary>
	UiLists.QuickListItem[] Items = null;

	[Viewtiful.Bind(Resource.Id.item_list)]
	ListView ListView { get; set; }

	[Viewtiful.Bind(Resource.Id.empty_label)]
	TextView EmptyLabel { get; set; }

	protected override int LayoutId { get { return Resource.Layout.quick_menu_controller_screen; } }

	protected override int ToolbarId { get { return Resource.Id.screen_toolbar; }  }

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(114682);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

		// Without a current session no adapter is set, and the list is hidden in favor of the
		// label.
		if (SettingsManager.Instance.CurrentSession != null)
		{
			UpdateMenu();
		}
		else
		{
			ListView.Visibility = ViewStates.Invisible;
			EmptyLabel.Visibility = ViewStates.Visible;
		}

		ListView.ItemClick += ItemClickHandler;
	}

	void UpdateMenu()
	{
		Items = new UiLists.QuickListItem[]
		{
			new UiLists.QuickListText(StringTable.GetString(114386), StringTable.GetString(114421)),
			new UiLists.QuickListText(StringTable.GetString(114003), StringTable.GetString(114043)),
			new UiLists.QuickListText(StringTable.GetString(114021), StringTable.GetString(114069)),
			new UiLists.QuickListText(StringTable.GetString(114054), StringTable.GetString(114093)),
			new UiLists.QuickListText(StringTable.GetString(114122), StringTable.GetString(113671))
		};

		var adapter = new UiLists.QuickListAdapter(Activity, Items);
		ListView.Adapter = adapter;
	}

	void ItemClickHandler(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The click position indexes Items directly, so position 2 maps to the third entry built
		// in UpdateMenu.
		string tag = (string)Items[e.Position].Tag;
		Viewtiful.ViewController controller;

		// The tag is compared with strings looked up from StringTable in order, and the first
		// equal one picks the controller.
		if (tag == StringTable.GetString(113757))
			controller = new ItemListController();
		else if (tag == StringTable.GetString(113742))
			controller = new PickupListScreen();
		else if (tag == StringTable.GetString(113846))
			controller = new DiagnosticsController();
		else if (tag == StringTable.GetString(107281))
			controller = new RangeValueSettingsController();
		else if (tag == StringTable.GetString(107322))
			controller = new NameListScreen();
		else
			controller = null;

		NavigationController.PushViewController(controller, true);
	}
}
