/*
 * Shows a short about list of a header and two text rows built from string-table entries, with a
 * footer below them that can't be selected. Tapping a row reads its tag and may push a help screen
 * or a device-list screen onto the navigation stack.
 */
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;


class AboutPage: HudViewControllerBase
{
	QuickListItem[] items;

	protected override int LayoutId { get { return Resource.Layout.main_list_view; } }
	protected override int ToolbarId { get { return Resource.Id.toolbar; } }

	[EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
	private ListView list { get; set; }

	public override void Init()
	{
		base.Init();
		Title = StringTable.GetString(92161);
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();

		InsetsExtensions.SetInsetsPadding(list, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
		// The footer is inflated without a parent and added before LoadListItems sets the adapter.
		// Passing false keeps it from being selected.
		View footerView = ((Android.App.Activity)Activity).LayoutInflater.Inflate(Resource.Layout.main_list_footer, null);
		list.AddFooterView(footerView, null, false);
		LoadListItems();
		list.ItemClick += HandleItemClick;
	}

	private void LoadListItems()
	{
		items = new QuickListItem[] {
			new QuickListHeader(StringTable.GetString(94017)),
			new QuickListText(StringTable.GetString(94048),StringTable.GetString(94048)),
			new QuickListText(StringTable.GetString(94105),StringTable.GetString(94105))
		};

		list.Adapter = new QuickListAdapter(Activity, items);
	}

	private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The footer comes after the adapter rows, so its position equals items.Length. Any
		// position at or past that has no entry in items and is ignored.
		if(e.Position >= items.Length) {
			return;
		}
		string tag = (string)items[e.Position].Tag;
		if(tag == StringTable.GetString(93787)) {
			NavigationController.PushViewController(new HelpScreen(), true);
		}
		else if(tag == StringTable.GetString(93823)) {
			NavigationController.PushViewController(new DeviceListScreen(), true);
		}
	}
}
