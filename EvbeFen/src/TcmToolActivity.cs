/*
 * Lists tool screens and opens the one tapped, provided a device is configured. Setup runs in
 * OnCreate and stops early when the launch is redirected. With no device, it shows a notice in
 * place of the list and wires no click handler, so the item array stays unset. Otherwise the array
 * built in PopulateToolList backs both the adapter and the click lookup.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using DrareTo.Droid;

[Activity(Label = "TCM Tool")]
class TcmToolActivity : PresenterActivity
{
    ListView toolList;
    TextView noDeviceText;
    QuickListItem[] toolItems;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.ActTcmTool);
        noDeviceText = FindViewById<TextView>(Resource.Id.NoDeviceText);
        toolList = FindViewById<ListView>(Resource.Id.ToolList);
        SetActionBar(FindViewById<Toolbar>(Resource.Id.Toolbar));

        if (LoggingPreferencesManager.Instance.Device == null)
        {
            toolList.Visibility = ViewStates.Invisible;
            noDeviceText.Visibility = ViewStates.Visible;
            return;
        }
        toolList.ItemClick += OnToolItemClick;
        PopulateToolList();
    }

    void PopulateToolList()
    {
        toolItems = new QuickListItem[]
        {
            new QuickListText(ResourceText.GetString(858620), typeof(WarningHistoryActivity)),
            new QuickListText(ResourceText.GetString(858604), typeof(OilTemperatureHistoryActivity)),
            new QuickListText(ResourceText.GetString(858580), typeof(ClutchLearningActivity)),
            new QuickListText(ResourceText.GetString(858564), typeof(ClutchAdjustmentActivity)),
            new QuickListText(ResourceText.GetString(858543), typeof(LaunchStatisticsActivity)),
        };

        toolList.Adapter = new QuickListAdapter(this, toolItems);
    }

    void OnToolItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Positions index toolItems because the adapter was built from that same array; for
        // example, position 2 selects the entry created with ClutchLearningActivity.
        StartActivityOnce(toolItems[e.Position].Tag as Type);
    }
}
