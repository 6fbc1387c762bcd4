/*
 * Shows an options list with two entries and hands a shared dashboard to child screens. The
 * dashboard and its file name are held in static properties, which callers must set before
 * starting this activity because both child paths read Dashboard. The colour path sends the
 * current colours as intent extras and writes the returned value back into Dashboard.Colors in
 * OnActivityResult. The background image path passes both values through static properties on
 * BackgroundImageActivity. The statics are cleared only when the activity finishes for good.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using System.Collections.Generic;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Options")]
internal class
OptionsActivity : PresenterActivity
{
    /// <summary>
    /// Request code for the colour settings screen
    /// </summary>
    const int ColourRequestCode = 0;

    /// <summary>
    /// List View holds the structure for the listview
    /// </summary>
    Android.Widget.ListView listView;

    /// <summary>
    /// Quick list Adapter
    /// </summary>
    QuickListAdapter adapter;

    public static XmlDashboardFile Dashboard
    {
        get { return dashboard; }
        set { dashboard = value; }
    }

    static XmlDashboardFile dashboard;

    public static string DashboardFileName
    {
        get { return dashboardFileName; }
        set { dashboardFileName = value; }
    }

    static string dashboardFileName;

    protected override void
    OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When the base class reports a redirected launch, no layout or list is set up.
        if (IsLaunchRedirected)
            return;
        SetContentView(Resource.Layout.OptionsLayout);
        base.SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
        listView = FindViewById<Android.Widget.ListView>(Resource.Id.optionsListView);
        ((Android.Widget.AdapterView)listView).ItemClick += OnItemClick;
        PopulateList();
    }

    protected override void
    OnDestroy()
    {
        // IsFinishing is false when Android recreates the activity, for example on rotation, so
        // the static dashboard survives that and is dropped only on a real exit.
        if (this.IsFinishing)
        {
            Dashboard = null;
            DashboardFileName = null;
        }

        base.OnDestroy();
    }

    protected override void
    OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        // Only the colour screen is started with this request code, in OpenColourSettings.
        if (requestCode == ColourRequestCode)
        {
            // Each of the ten colour fields takes the value of the same "colour" extra.
            Dashboard.Colors.Background = data.GetStringExtra("colour");
            Dashboard.Colors.NormalTitleText = data.GetStringExtra("colour");
            Dashboard.Colors.NormalValueText = data.GetStringExtra("colour");
            Dashboard.Colors.NormalUnitText = data.GetStringExtra("colour");
            Dashboard.Colors.NormalBarTrack = data.GetStringExtra("colour");
            Dashboard.Colors.NormalBarFill = data.GetStringExtra("colour");
            Dashboard.Colors.Alarm = data.GetStringExtra("colour");
            Dashboard.Colors.WarmingUp = data.GetStringExtra("colour");
            Dashboard.Colors.ChartAreaBackground = data.GetStringExtra("colour");
            Dashboard.Colors.ChartAxes = data.GetStringExtra("colour");
        }
    }

    void
    PopulateList()
    {
        // OnItemClick compares each item's Tag with the strings "gauges" and "colours", so these
        // entries and those checks must stay in step.
        QuickListItem[] items = new QuickListItem[]
        {
            new QuickListText ("Gauges", "gauges"),
            new QuickListText ("Colours", "colours")
        };
        {

            adapter = new QuickListAdapter(this, items);
            ((Android.Widget.AdapterView<Android.Widget.IListAdapter>)listView).Adapter = adapter;
        }
    }

    void
    OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // A null tag, or a tag that is neither string, does nothing.
        string tag = (string)adapter[e.Position].Tag;
        string what;

        if (tag != null)
        {
            what = tag;

            if (what == "gauges")
            {
                // The "gauges" entry opens the background image screen.
                OpenBackgroundImage();
            }

            else if (what == "colours")
            {
                OpenColourSettings();
            }
        }
    }

    void
    OpenColourSettings()
    {
        var intent = new Intent(this, typeof(ColourSettingsActivity));

        // Each extra is keyed by a colour name and read from the current Dashboard.Colors, which
        // must not be null here.
        intent.PutExtra("Background", Dashboard.Colors.Background);
        intent.PutExtra("NormalTitleText", Dashboard.Colors.NormalTitleText);
        intent.PutExtra("NormalValueText", Dashboard.Colors.NormalValueText);
        intent.PutExtra("RedlineValue", Dashboard.Colors.NormalUnitText);
        intent.PutExtra("NormalBarTrack", Dashboard.Colors.NormalBarTrack);
        intent.PutExtra("NormalBarFill", Dashboard.Colors.NormalBarFill);
        intent.PutExtra("Alarm", Dashboard.Colors.Alarm);
        intent.PutExtra("WarmingUp", Dashboard.Colors.WarmingUp);
        intent.PutExtra("ChartAreaBackground", Dashboard.Colors.ChartAreaBackground);
        intent.PutExtra("ChartAxes", Dashboard.Colors.ChartAxes);
        StartActivityOnce(intent, ColourRequestCode);
    }

    void
    OpenBackgroundImage()
    {
        // Both statics must be set before the activity starts.
        BackgroundImageActivity.Dashboard = Dashboard;
        BackgroundImageActivity.BackgroundPath = DashboardFileName;
        StartActivityOnce(typeof(BackgroundImageActivity));
    }
}
