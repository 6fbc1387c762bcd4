/*
 * Lists the saved dashboards and lets the user pick, open or delete one, or name a new one. Each
 * row is built by loading a dashboard and describing its vehicle type, and the row matching the
 * current vehicle's active dashboard is drawn bold. Tapping a row opens a detail screen whose
 * Selected and Deleted events come back here. Choosing or naming a dashboard stores it as active
 * in settings, keyed by the current vehicle's display name, then raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Graphics;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DashboardListScreen : HudViewControllerBase
{
	protected override int LayoutId
	{
		get { return Resource.Layout.list_screen; }
	}

	protected override int ToolbarId
	{
		get { return Resource.Id.screen_toolbar; }
	}

	protected override int OptionsMenuId {
		get {
			return Resource.Menu.dashboard_list_menu;
		}
	}

	[Bind(Resource.Id.item_list)]
	ListView ListView { get; set; }

	public event EventHandler SelectionChanged;

	public override void Init ()
	{
		base.Init ();
		Title = "Displays and Alarms";
	}

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();

		InsetsExtensions.SetInsetsPadding (ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		ListView.ItemClick += HandleItemClick;

		CreateAdapter ();
	}

	private void CreateAdapter()
	{
		var items = new List<QuickListNameValue>();

		// Each stored name yields one row. A file that throws FileLoadException still gets a "Bad
		// File" row with a null tag, so rows stay one per name and a click on that row does
		// nothing.
		foreach (var name in BlockWriter.ListDashboards())
		{
			try {
				var dash = BlockWriter.LoadDashboard (name);

				var type = EcuProvider.Create (dash.VehicleId);

				items.Add (
					new QuickListNameValue(
					dash.Name,
					type.Summary,
					name));
			}
			catch (System.IO.FileLoadException e) 
			{
				System.Diagnostics.Trace.TraceError ("BAD FILE "+name+" - "+e.Message);
				items.Add (new QuickListNameValue("Bad File", e.Message, null));
			}
		}

		// Rows are matched on their tag, which is the stored file name rather than the dashboard's
		// display name.
		var selected = GetActiveDashboard ();

		foreach (var item in items) {
			var tag = (string)item.Tag;
			if (selected == tag) {
				item.NameTypeface = Typeface.DefaultBold;
				item.NameColor = ThemeResolver.ResolveColor (Theme, 16843827);
			}
		}

		// Kept in a field in the same order as the adapter so HandleItemClick can turn a click
		// position back into a row tag.
		quickListItems = items.ToArray();

		ListView.Adapter = new QuickListAdapter (Activity, quickListItems);
	}

	public override bool OptionsItemSelected (Android.Views.IMenuItem item)
	{
		var id = item.ItemId;
		var newDashboardFragment = new TextEntryController();

		// Only the new-dashboard item opens name entry, and the name it returns becomes the active
		// dashboard. Every item still falls through to the base handler.
		if (id == Resource.Id.DashboardNew)
		{
			newDashboardFragment.ResultReady += OnNewDashboardNamed;

			NavigationController.PushViewController(newDashboardFragment, true);
		}

		return base.OptionsItemSelected (item);
	}

	private void OnNewDashboardNamed(object sender, string name)
	{
		SelectDashboard(name);
	}

	private void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// A null tag marks a bad-file row and is skipped.
		var dashName = (string) quickListItems [e.Position].Tag;

		if (dashName != null)
		{
			/* clicked on a dash */
			var loadfrag = new VehicleDetailActivity()
			{
				VehicleKey = dashName,
			};
			loadfrag.Selected += OnDashboardSelected;
			loadfrag.Deleted += OnDashboardDeleted;

			NavigationController.PushViewController(loadfrag, true);
		}
	}

	private void OnDashboardSelected(object sender, string name)
	{
		/* this is the name chosen */
		SelectDashboard(name);
	}

	private void OnDashboardDeleted(object sender, string name)
	{
		string dashName = name;
		/*
		* this could NOT be the active dashboard...
		*/
		if (dashName == GetActiveDashboard()) {
			ClearActiveDashboard ();
		}

		NavigationController.PopToViewController(this, true);
	}

	private void SelectDashboard(string name)
	{
		SetActiveDashboard(name);
		// Copying the handler to a local before the null check keeps an unsubscribe between check
		// and call from invoking null. The event args passed are null.
		var handler = SelectionChanged;
		if (handler == null)
			return;

		handler(this, null);
	}

	private string GetActiveDashboard()
	{
		var userid = SettingsManager.Instance.CurrentVehicle.DisplayName;
		// When the vehicle has no entry, TryGetValue leaves dash at its default, and BlockWriter
		// decides the name returned.
		SettingsManager.Instance.Settings.Dashboard.ActiveDashboards.TryGetValue(userid, out var dash);

		return BlockWriter.GetActiveDashboardName(userid, dash);
	}

	private void SetActiveDashboard(string name)
	{
		var userid = SettingsManager.Instance.CurrentVehicle.DisplayName;

		// Stores BlockWriter's stored form of the name, not the raw name, and saves the settings
		// at once.
		SettingsManager.Instance.Settings.Dashboard.ActiveDashboards[userid] = BlockWriter.GetStoredDashboardName(name);

		SettingsManager.Instance.Settings.Save();
	}

	private void ClearActiveDashboard()
	{
		var userid = SettingsManager.Instance.CurrentVehicle.DisplayName;
		if (SettingsManager.Instance.Settings.Dashboard.ActiveDashboards.ContainsKey(userid))
			SettingsManager.Instance.Settings.Dashboard.ActiveDashboards.Remove(userid);

		// Saves even when the vehicle had no entry to remove.
		SettingsManager.Instance.Settings.Save();
	}

	QuickListItem[] quickListItems;
}
