/*
 * Lists the indicators of the active logging record and opens ItemDetailActivity for the tapped
 * one. UpdateDisplay keeps the Severity array in data and builds the rows in the same order, so a
 * row position indexes data directly.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using System.Linq;

[Activity(Label = "Malfunction indicators")]
class MalfunctionIndicatorsActivity : PresenterActivity
{
	Severity[] data;
	QuickListItem[] items;
	ListView main_listview;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
		{
			return;
		}

		SetContentView(Resource.Layout.list_activity);

		main_listview = FindViewById<ListView>(Resource.Id.ListItems);

		SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
		UpdateDisplay();

		main_listview.ItemClick += Main_listview_ItemClick;
	}

	void UpdateDisplay()
	{
		// Reloads from the active record on each call, so data always matches the adapter just
		// built.
		data = LoggingPreferencesManager.Instance.ActiveRecord.Indicators;

		items = data.Select(d => new QuickListText(MalfunctionIndicatorMonitor.GetDisplayName(d), null)).ToArray();
		main_listview.Adapter = new QuickListAdapter(this, items);
	}

	void Main_listview_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		Severity selectedData = data[e.Position];

		Intent intent = new Intent(this, typeof(ItemDetailActivity));
		// The severity travels as an int taken from its byte, and the title as its display name.
		// Both use the same extra keys that ItemDetailActivity reads.
		intent.PutExtra(ResourceText.GetString(867614), (int)(byte)selectedData);
		intent.PutExtra(ResourceText.GetString(867592), MalfunctionIndicatorMonitor.GetDisplayName(selectedData));

		StartActivityOnce(intent);
	}
}
