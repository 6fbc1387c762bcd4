/*
 * Shows a two-entry menu in a list and pushes a new page onto the navigation stack when an entry
 * is tapped. ViewDidLoad attaches the click handler and then builds the options array and its
 * adapter. The click handler uses the tapped position to look up the item in that same array and
 * switches on the item's tag string.
 */
using Android.OS;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class ItemListViewController : HudViewControllerBase
{
	[ Bind( Resource.Id.listView ) ] ListView listView { get; set; }

	/// <summary>
	/// Adapter positions index straight into this array, so the click handler relies on it holding
	/// the adapter's items in the same order.
	/// </summary>
	QuickListItem[ ] optionsList;

	protected override int LayoutId => Resource.Layout.screen_list;

	protected override int ToolbarId => Resource.Id.toolbar;

	public override void Init ( )
	{
		base.Init( );

		Title = "Advanced Users";
	}

	public override void ViewDidLoad ( )
	{
		base.ViewDidLoad( );

		listView.ItemClick += this.OnListItemClicked;

		this.AddOptionsList( );

		InsetsExtensions.SetInsetsPadding( listView, ViewFlags.Background | ViewFlags.LineColor | ViewFlags.Selectable );
	}

	void AddOptionsList ( )
	{
		optionsList = new QuickListItem[ ] { new QuickListText( "Benchmark Testing", "BenchmarkTesting" ), new QuickListText( "ECU Manager", "ECUUpdate" ) };

		listView.Adapter = new QuickListAdapter( Activity, optionsList );
	}

	void OnListItemClicked ( object sender, Android.Widget.AdapterView.ItemClickEventArgs e )
	{
		QuickListItem item = optionsList[ e.Position ];

		// Tags that match neither case fall through, so the tap does nothing.
		switch ( item.Tag as string )
		{
			case "BenchmarkTesting":

				NavigationController.PushViewController( new LoadPageView( ), true );
				break;

			case "ECUUpdate":

				NavigationController.PushViewController( new DataLogPage( ), true );
				break;
		}
	}
}
