/*
 * Lets the user pick a vehicle id, either by reusing the last recognised id from the logging
 * preferences or by browsing VehicleListActivity, and hands that id back to its caller as an Ok
 * result. Both paths end in ExitWithResult, which puts the id under one extra key and finishes.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using DrareTo.Droid;

[Activity (Label = "Manual selection")]
class ManualSelectionActivity : PresenterActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When IsLaunchRedirected is set, the rest of setup is skipped and no views are looked up.
        if (IsLaunchRedirected)
            return;

        SetContentView (Resource.Layout.manualvehicleactivity);

        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

        string result = LoggingPreferencesManager.Instance.Settings.LastRecognisedVehicleId;
        // A null id means no vehicle has been recognised, so automatic search is disabled and only
        // the manual list can produce a result.
        if (result != null)
        {
            FindViewById<TextView>(Resource.Id.VehicleNameText).Text = EcuProfile.Create(result).ProfileTitle;
            FindViewById<Button>(Resource.Id.AutomaticSearch).Enabled = true;
        }
        else
        {
            FindViewById<TextView>(Resource.Id.VehicleNameText).Text = "Vehicle not recognised.";
            FindViewById<Button>(Resource.Id.AutomaticSearch).Enabled = false;
        }

        FindViewById<Button>(Resource.Id.AutomaticSearch).Click += OnAutomaticSearch;
        FindViewById<Button>(Resource.Id.ManualSearch).Click += OnManualSearch;
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        // A cancelled or failed list choice leaves this activity open so the user can choose
        // again.
        if (resultCode != Result.Ok)
            return;

        var result = data.GetStringExtra(ResourceText.GetString(850645));
        // The id chosen in VehicleListActivity is passed straight on under the same key.
        ExitWithResult(result);
    }

    void OnAutomaticSearch(object sender, EventArgs args)
    {
        ExitWithResult(LoggingPreferencesManager.Instance.Settings.LastRecognisedVehicleId);
    }
    void OnManualSearch(object sender, EventArgs args)
    {
        // OnActivityResult does not inspect the request code, so any Ok result that comes back is
        // taken as this list's choice.
        StartActivityOnce(typeof(VehicleListActivity), 0);
    }

    void ExitWithResult(string result)
    {
        var intent = new Intent();
        intent.PutExtra(ResourceText.GetString(850645), result);
        SetResult(Result.Ok, intent);
        Finish();
    }
}
