/*
 * Shows a short menu of ECM tools, where each row's tag is the activity type it opens. If the
 * logging preferences hold no device, the list is hidden, an instructions text is shown instead,
 * and no items are built.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using EvbeFen.Android;
using Android.Net.Wifi;

[Activity(Label = "ECM Tool")]
class EcmToolActivity : PresenterActivity
{
	ListView _listView;
	TextView _instructionsTextView;

	QuickListItem[] _quickListItems;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		if (IsLaunchRedirected)
			return;

		SetContentView(Resource.Layout.ecm_tool);

		_listView = FindViewById<ListView>(Resource.Id.ListItems);
		_listView.ItemClick += listView_ItemClick;

		_instructionsTextView = FindViewById<TextView>(Resource.Id.ModuleValuesStatus);

		SetActionBar(FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));

		var vehicle = LoggingPreferencesManager.Instance;

		// The early return leaves _quickListItems unset, and the hidden list gives the user
		// nothing to tap.
		if (vehicle.Device == null)
		{
			_listView.Visibility = ViewStates.Invisible;
			_instructionsTextView.Visibility = ViewStates.Visible;
			return;
		}

		createQuickList();
	}

	void createQuickList()
	{
		_quickListItems = new QuickListItem[]
		{
			new QuickListText("ECU Reset", typeof(EcuResetActivity)),
			new QuickListText("Idle Learning", typeof(IdleLearningActivity)),
		};

		_listView.Adapter = new QuickListAdapter(this, _quickListItems);
	}

	void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		// The tag is the Type given in createQuickList, and the position indexes the same array
		// the adapter shows.
		var activityType = (Type)_quickListItems[e.Position].Tag;

		StartActivityOnce(activityType);
	}
}
