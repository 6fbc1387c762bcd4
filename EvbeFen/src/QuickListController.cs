/*
 * Shows a list built from SettingsManager's current vehicle: a name row, an optional read value
 * row, a header, then one row per entry that supports readout. Tapping a row tagged with an
 * EcuInfo2 pushes a DealerDetailPage for it. The share menu item builds a text report from the
 * same settings and shares it.
 */
using System.Linq;
using Android.OS;
using Android.Widget;
using Android.Views;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System.Collections.Generic;
using DrareTo.Droid;

class QuickListController : HudViewControllerBase
{
	protected override int LayoutId
	{
		get { return Resource.Layout.menu_log; }
	}

	protected override int ToolbarId
	{
		get { return Resource.Id.toolbar_actionbar; }
	}

	protected override int OptionsMenuId
	{
		get { return Resource.Menu.log; }
	}

	[Bind (Resource.Id.listview)]
	ListView _list { get; set; }

	public override void Init ()
	{
		base.Init ();
		Title = StringTable.GetString(82640);
	}

	/// <summary>
	/// Holds the rows in adapter order so OnItemClicked can index them by click position;
	/// ViewDidLoad fills it before attaching the click handler.
	/// </summary>
	QuickListItem[] items;

	public override void ViewDidLoad ()
	{
		base.ViewDidLoad ();

		InsetsExtensions.SetInsetsPadding(_list, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

		FillList ();

		_list.ItemClick += OnItemClicked;
	}

	void FillList ()
	{
		var list = new List<QuickListItem> ();
		list.Add (new QuickListNameValue (StringTable.GetString(82265), SettingsManager.Instance.DisplayVehicleName, null));

		// Added only when a value exists, so every later row moves up one position when it is
		// missing.
		if (SettingsManager.Instance.ReadValue != null) {
			list.Add (new QuickListNameValue (StringTable.GetString(82260), SettingsManager.Instance.ReadValue, null));
		}

		list.Add (new QuickListHeader (StringTable.GetString(82256)));

		var data = SettingsManager.Instance.CurrentVehicle.Entries;

		// Each row's tag is the entry itself, which OnItemClicked reads back.
		list.AddRange (data.Where(x => x.SupportsReadout).Select (x => new QuickListNameValue (x.Name, StringTable.GetString(81927), x)));

		items = list.ToArray ();
		_list.Adapter = new QuickListAdapter (Activity, items);
	}

	void OnItemClicked (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
	{
		var table = items [e.Position];

		// Rows built with a null tag give null here, so tapping them does nothing.
		var descriptor = table.Tag as EcuInfo2;

		if (descriptor != null) {
			var viewcontroller = new DealerDetailPage {
				Title = descriptor.Name,
				CalibrationId = descriptor
			};

			NavigationController.PushViewController (viewcontroller, true);
		}
	}

	public override bool OptionsItemSelected (IMenuItem item)
	{
		if (item.ItemId == Resource.Id.share) {
			var helper = SettingsManager.Instance;

			var message = ReportBuilder.BuildReport (
			                          helper.CurrentVehicle,
			                          helper.ReadValue,
			                          helper.ItemNames,
			                          helper.ItemStates);

			ReportSharer.ShareText (Activity,
				StringTable.GetString(82668),
				message);
			// Returning true marks the share item as handled; other items go to the base class.
			return true;
		}

		return base.OptionsItemSelected (item);
	}
}
