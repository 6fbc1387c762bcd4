using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.WebApi.EvbeFenCloud;

/// <summary>
/// Lists the tuners of the cloud; the one tapped becomes the settings' tuner (saved) and the
/// screen returns Result.Ok. Leaving without a choice returns Result.Canceled.
/// </summary>
[Activity(Label = "Tuners")]
class TunerChooserActivity : PresenterActivity
{
    private Tuner[] tuners = new Tuner[0];
    private ListView listView;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(DrareTo.Resource.Layout.list_activity);
        SetActionBar(FindViewById<Toolbar>(DrareTo.Resource.Id.ActionBarToolbar));
        listView = FindViewById<ListView>(DrareTo.Resource.Id.ListItems);
        listView.ItemClick += OnTunerClick;
        SetResult(Result.Canceled);
        LoadTunersAsync().Forget();
    }

    private async System.Threading.Tasks.Task LoadTunersAsync()
    {
        try
        {
            tuners = await new CloudApiClient().GetTuners();
            listView.Adapter = new QuickListAdapter(this, tuners.Select(tuner => new QuickListText(tuner.Company)).ToArray());
        }
        catch (Exception ex)
        {
            ShowErrorMessage(ex.Message);
        }
    }

    private void OnTunerClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        Tuner tuner = tuners[e.Position];
        var settings = LoggingPreferencesManager.Instance.Settings;
        settings.Tuner.Id = tuner.Id;
        settings.Tuner.Name = tuner.Company;
        settings.Tuner.Email = tuner.Email;
        settings.Tuner.Phone = tuner.PhoneNumber;
        settings.Tuner.Website = tuner.Website;
        settings.Tuner.SellsCustomTunes = tuner.CustomTunes;
        settings.Tuner.SellsOtsTunes = tuner.OtsTunes;
        settings.Save();
        SetResult(Result.Ok);
        Finish();
    }
}
