/*
 * Lists the logging session's vehicle name, the selected name when there is one, and each catalog
 * module that requires a seed key, and opens a detail screen when a module row is tapped. OnCreate
 * builds the list through SetUpMenuItems, which stores the same array that it hands to the
 * adapter; the click handler indexes that array by position. The help menu action builds a text
 * report from the same session and shares it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Xml.Serialization;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using DrareTo;
using Newtonsoft.Json;
using OxyPlot;
using SkiaSharp;
using Directory = System.IO.Directory;
using Exception = System.Exception;
using File = System.IO.File;
using Intent = Android.Content.Intent;
using Path = System.IO.Path;
using QuickListItem = EvbeFen.Android.QuickListItem;
using Uri = Android.Net.Uri;

[Activity(Label = "Vehicle info")]
class VehicleInfoActivity : PresenterActivity
{
	QuickListItem[] menuItems;

	protected override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		// When the base class reports a redirected launch, layout and list setup are skipped, so
		// no adapter or click handler is attached on that path.
		if (IsLaunchRedirected)
			return;

		SetContentView(Resource.Layout.list_with_toolbar);

		SetActionBar(FindViewById<Toolbar>(Resource.Id.my_toolbar));

		FindViewById<ListView>(Resource.Id.list_view).ItemClick += OnFileOperationsClick;

		SetUpMenuItems();
	}

	public override bool OnCreateOptionsMenu(IMenu menu)
	{
		MenuInflater.Inflate(Resource.Menu.nowps_menu, menu);
		return base.OnCreateOptionsMenu(menu);
	}

	public override bool OnOptionsItemSelected(IMenuItem item)
	{
		switch (item.ItemId)
		{
			case Resource.Id.action_help:
				var session = LoggingPreferencesManager.Instance;
				// The report reads the session singleton's values at the moment the item is
				// picked, not the values captured when the list was built.
				var report = ReportFormatter.BuildReport(session.Catalog, session.SelectedName, session.CalibrationIds, session.Records);
				FileShareHelper.ShareText(this, ResourceText.GetString(843954), report);
				return true;
		}

		return base.OnOptionsItemSelected(item);
	}

	void SetUpMenuItems()
	{
		var menuItems = new List<QuickListItem>();

		menuItems.Add(new QuickListNameValue(GetString(Resource.String.LabelItemDistributor), LoggingPreferencesManager.Instance.VehicleName, null));

		// This row is added only when a name is selected, which shifts every later row down by one
		// position; clicks stay correct because they index the same array that the adapter shows.
		if (LoggingPreferencesManager.Instance.SelectedName != null)
			menuItems.Add(new QuickListNameValue(GetString(Resource.String.LabelItemSerial), LoggingPreferencesManager.Instance.SelectedName, null));

		menuItems.Add(new QuickListHeader(GetString(Resource.String.LabelItemVehicleInfo)));
		// Each module row's Tag holds its EcuDefinition, which the click handler depends on; rows
		// without a module tag are ignored on click.
		menuItems.AddRange(LoggingPreferencesManager.Instance.Catalog.Modules.Where(x => x.RequiresSeedKey).Select(item => new QuickListNameValue(item.FamilyName, ResourceText.GetString(843896), item)));

		this.menuItems = menuItems.ToArray();

		FindViewById<ListView>(Resource.Id.list_view).Adapter = new QuickListAdapter(this, this.menuItems);
	}

	void OnFileOperationsClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		var clickedItem = menuItems[e.Position];

		// The vehicle and serial rows were given a null tag, so the cast yields null and the tap
		// does nothing.
		var moduleInfo = clickedItem.Tag as EcuDefinition;

		if (moduleInfo == null)
			return;

		var moduleIntent = new Intent(this, typeof(EcuInfoActivity));
		// The detail screen gets the unit's index in Catalog.Modules rather than the object, so the
		// catalog must keep the same order until that screen reads it; a unit no longer in the
		// array gives -1.
		moduleIntent.PutExtra("moduleId", Array.IndexOf<EcuDefinition>(LoggingPreferencesManager.Instance.Catalog.Modules, moduleInfo));
		StartActivityOnce(moduleIntent);
	}
}
