/*
 * Lists the dashboards found on storage, marks the one active for the current profile, and lets
 * the user open one for details or create a new one. OnCreate builds the list through
 * UpdateDashboardList, which fills _mDashboards, whose tags are file paths. A click on an item
 * starts the details activity with that item's path. Results from child activities arrive in
 * OnActivityResult, which either switches the active dashboard through ChangeCurrentDashboard or
 * rebuilds the list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "Dashboard manager")]
internal class DashboardManagerActivity : PresenterActivity
{
    /// <summary>
    /// Request codes tell OnActivityResult which child activity has returned.
    /// </summary>
    private const int RequestCreateDashboard = 1;
    private const int RequestDashboardDetails = 2;

    /// <summary>
    /// This custom result is set by ChangeCurrentDashboard, and the details activity is expected to
    /// return it when a dashboard is picked there.
    /// </summary>
    private const Result ResultDashboardChosen = Result.FirstUser + 1;

    /// <summary>
    /// Holds the rows bound to the ListView, so click positions index straight into it; it must
    /// always be replaced together with the adapter.
    /// </summary>
    private QuickListItem[] _mDashboards;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Returns before any view is built, so neither the list nor the toolbar is set up.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.dashboard_manager);

        var dashboardlist = FindViewById<ListView>(Resource.Id.ListItems);
        dashboardlist.ItemClick += DashboardList_OnItemClick;

        UpdateDashboardList();

        var toolbar = FindViewById<Toolbar>(Resource.Id.ActionBarToolbar);
        SetActionBar(toolbar);
    }

    private void UpdateDashboardList()
    {
        var profileName = LoggingPreferencesManager.Instance.Catalog.ProfileName;
        var pairs = new List<QuickListNameValue>();

        var files = DashboardFileStore.GetDashboardDirectories();

        for (var i = 0; i < files.Length; i++)
        {
            var file = files[i];
            try
            {
                // Only a FileLoadException becomes a placeholder row, with the error text and a
                // null tag, so it is shown but cannot be opened.
                var xmlDash = DashboardFileStore.LoadDashboardFile(file);

                var vehicle = EcuProfile.Create(xmlDash.VehicleId);
                pairs.Add(new QuickListNameValue(xmlDash.Name, vehicle.ProfileTitle, file));
            }
            catch (FileLoadException exc)
            {
                Trace.TraceError(ResourceText.GetString(851996) + file + ResourceText.GetString(851974) + exc.Message);
                pairs.Add(new QuickListNameValue(ResourceText.GetString(852475), exc.Message, null));
            }
        }

        // If the profile has no entry, TryGetValue leaves activeDashboard null.
        LoggingPreferencesManager.Instance.Settings.Dashboard.ActiveDashboards.TryGetValue(profileName, out string activeDashboard);
        var dashname = DashboardFileStore.FindDashboardByVehicle(profileName, activeDashboard);

        // Mark the active dashboard in the list
        foreach (var pair in pairs)
        {
            var itemtag = (string)pair.Tag;

            // Compares each row's file path with the resolved active dashboard; only matching rows
            // get bold green text.
            if (dashname != itemtag)
            {
                continue;
            }

            pair.NameTypeface = Android.Graphics.Typeface.DefaultBold;
            pair.NameColor = ResultColors.SuccessColor;
        }

        // Stored before the adapter is attached, so the click handler sees the same rows that are
        // displayed.
        _mDashboards = pairs.ToArray();

        var dashboardListAdapter = new QuickListAdapter(this, _mDashboards);

        FindViewById<ListView>(Resource.Id.ListItems).Adapter = dashboardListAdapter;
    }

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.dashboard_manager_menu, menu);
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        // Identify the chosen menu item
        var itemId = item.ItemId;
        if (itemId == Resource.Id.MenuCreateDashboard)
        {
            StartActivityOnce(typeof(CreateDashboardActivity), RequestCreateDashboard);
        }

        return base.OnOptionsItemSelected(item);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        string filename;

        // The intent data is read only for a successful result.
        if (requestCode == RequestCreateDashboard)
        {
            if (resultCode == Result.Ok)
            {
                filename = data.GetStringExtra(ResourceText.GetString(852467));
                ChangeCurrentDashboard(filename);
            }
        }
        else if (requestCode == RequestDashboardDetails)
        {
            if (resultCode == ResultDashboardChosen)
            {
                filename = data.GetStringExtra(ResourceText.GetString(852467));
                ChangeCurrentDashboard(filename);
            }
            else
            {
                // Any other result from the details activity, including a cancel, reloads the list
                // from storage.
                UpdateDashboardList();
            }
        }
    }

    private void DashboardList_OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var filename = (string)_mDashboards[e.Position].Tag;
        // Placeholder rows have null tags, so clicking them does nothing.
        if (filename != null)
        {
            var dashDetailsIntent = new Intent(this, typeof(DashboardDetailsActivity));
            dashDetailsIntent.PutExtra(ResourceText.GetString(852460), filename);
            StartActivityOnce(dashDetailsIntent, RequestDashboardDetails);
        }
    }

    private void ChangeCurrentDashboard(string filename)
    {
        var profileName = LoggingPreferencesManager.Instance.Catalog.ProfileName;

        // Stores the dashboard name derived from the file under the current profile, then saves
        // the settings before the activity finishes.
        LoggingPreferencesManager.Instance.Settings.Dashboard.ActiveDashboards[profileName] = DashboardFileStore.GetDashboardName(filename);
        LoggingPreferencesManager.Instance.Settings.Save();
        SetResult(ResultDashboardChosen);
        Finish();
    }
}
