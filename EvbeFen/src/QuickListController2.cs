/*
 * Shows a two-row settings list whose rows are told apart by their string tags. One row pushes
 * AboutPage. The other starts device selection in the base activity, and the resulting string
 * becomes the SelectedName of a pushed InterfaceSettingsScreen.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class QuickListController2 : BluetoothDeviceActivity
{
	protected override int LayoutId => Resource.Layout.list_screen;
	protected override int ToolbarId => Resource.Id.screen_toolbar;
	QuickListItem[] _listItems;
	[Bind (Resource.Id.item_list)] ListView _listView { get; set; }

	public override void Init ()
	{
		base.Init ();
		Title = "Settings";
	}

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();
		InsetsExtensions.SetInsetsPadding (_listView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
		_createList ();
		_listView.ItemClick += _listView_ItemClick;
	}

	void _createList ()
	{
		_listItems = new QuickListItem[]
		{
			new QuickListText("Visit our website", "visit-the-website"),
			new QuickListText("$DrareTo version", "app-version")
		};

		_listView.Adapter = new QuickListAdapter(Activity, _listItems);
	}

	void _listView_ItemClick (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
	{
		// e.Position indexes _listItems directly, so it relies on the adapter showing the items in
		// array order.
		var item = _listItems[e.Position];
		switch (item.Tag as string)
		{
		case "visit-the-website":
			NavigationController.PushViewController (new AboutPage (), true);
			break;

		case "app-version":
			startDeviceSelection ();
			break;

		default:
			break;
		}
	}

	void startDeviceSelection ()
	{
		// When the base already reports a callback, a second selection is not started.
		if (HasCallback)
			return;
		BeginDeviceSelection (display);
	}

	void display (string data)
	{
		var settingsScreen = new InterfaceSettingsScreen { SelectedName = data };
		NavigationController.PushViewController (settingsScreen, true);
	}
}
