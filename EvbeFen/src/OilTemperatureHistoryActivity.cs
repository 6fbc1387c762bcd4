/*
 * Two Android activities each show a small list of values read from the logging device. Each
 * activity returns its nested screen type through PresenterType, and the base activity hosts that
 * screen. In OnCreateWithState the screen loads the shared list layout, sets the toolbar and casts
 * the selected logging device to TcmDataReader. On a fresh start it reads the device
 * asynchronously and fills the list with name/value rows. Otherwise it reuses the rows it already
 * holds.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using DrareTo.Droid;
using EvbeFen.Android;

/// <summary>
/// Oil temperature history viewer
/// </summary>
[Activity(Label = "Oil temperature history")]
class OilTemperatureHistoryActivity : PresenterActivity
{
    /// <summary>
    /// Returns the nested screen type rather than an instance, so the base class decides when the
    /// screen is created.
    /// </summary>
    protected override Type PresenterType
    {
        get
        {
            return typeof(OilTemperatureHistoryScreen);
        }
    }
    class OilTemperatureHistoryScreen : ActivityHostBase<OilTemperatureHistoryActivity>
    {
        private ListView listView;
        private QuickListItem[] items;
        private TcmDataReader dataReader;
        /// <summary>
        /// This is backed by a plain field and is reassigned from the global logging device each
        /// time OnCreateWithState runs.
        /// </summary>
        private TcmDataReader DataReader
        {
            get {
            return dataReader; }
            set {
            dataReader = value; }
        }
        protected override void OnCreateWithState(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.activity_datalog_simple_listview);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));
            // Throws InvalidCastException if the selected device is not an TcmDataReader.
            DataReader = (TcmDataReader)LoggingPreferencesManager.Instance.Device;
            listView = Activity.FindViewById<ListView>(Resource.Id.listView1);
            // Only a fresh start reads the device. On any other start the list is rebuilt from
            // items already held, and it stays empty if items is null.
            if (Activity.IsFreshStart)
            {
                // The task is discarded, so OnCreateWithState returns before the read finishes.
                // Any failures are caught inside LoadHistoryAsync.
                TaskExtensions.Forget(LoadHistoryAsync());
                return;
            }
            if (items != null)
            {
                listView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
            }
        }
        private async Task LoadHistoryAsync()
        {
            try
            {
                Activity.ShowProgress(null, - 1);
                TimingWindow received = await DataReader.ReadVehicleInfoAsync();
                // Fields of the returned window map to labels by position: Start to Min, Stop to
                // Max, Step to Avge, Timeout to time above 115, and Retry to time below 40.
                items = new EvbeFen.Android.QuickListItem[]
                {
                    new EvbeFen.Android.QuickListNameValue("Min", received.Start.ToString()),
                    new EvbeFen.Android.QuickListNameValue("Max", received.Stop.ToString()),
                    new EvbeFen.Android.QuickListNameValue("Avge", received.Step.ToString()),
                    new EvbeFen.Android.QuickListNameValue("Total time > 115*C", received.Timeout.ToString()),
                    new EvbeFen.Android.QuickListNameValue("Total time < 40*C", received.Retry.ToString())
                };
                // Assigning the adapter after the await means the list stays blank until the
                // device replies.
                listView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
                Activity.HideProgress();
            }
            catch (Exception we)
            {
                // Only the message is shown. If the read throws, items keeps its earlier value,
                // which a later non-fresh start will display.
                Activity.ShowErrorMessage(we.Message);
            }
        }
    }
}
/// <summary>
/// Launch statistics page
/// </summary>
[Activity(Label = "Launch statistics")]
class LaunchStatisticsActivity : PresenterActivity
{
    protected override Type PresenterType
    {
        get
        {
            return typeof(LaunchStatisticsScreen);
        }
    }
    class LaunchStatisticsScreen : ActivityHostBase<LaunchStatisticsActivity>
    {
        private ListView listView;
        private QuickListItem[] items;
        private TcmDataReader dataReader;
        private TcmDataReader DataReader
        {
            get {
            return dataReader; }
            set {
            dataReader = value; }
        }
        protected override void OnCreateWithState(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.activity_datalog_simple_listview);
            listView = Activity.FindViewById<ListView>(Resource.Id.listView1);
            // Uses the same direct cast as the history screen, so a device of another type fails
            // here before any read starts.
            DataReader = (TcmDataReader)LoggingPreferencesManager.Instance.Device;
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));
            if (Activity.IsFreshStart)
            {
                // As in the history screen, only a fresh start queries the device, and the task is
                // not awaited.
                TaskExtensions.Forget(LoadStatisticsAsync());
                return;
            }
            if (items != null)
            {
                listView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
            }
        }
        private async Task LoadStatisticsAsync()
        {
            try
            {
                Activity.ShowProgress(null, - 1);
                // A single value comes back, and its ToString text fills the only row of the list.
                var x = await DataReader.ReadChecksumAsync();
                items = new EvbeFen.Android.QuickListItem[]
                {
                    new EvbeFen.Android.QuickListNameValue("Total launches on this device", x.ToString())
                };
                listView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
                Activity.HideProgress();
            }
            catch (Exception we)
            {
                // On failure the list keeps its previous adapter, or none if this was the first
                // load.
                Activity.ShowErrorMessage(we.Message);
            }
        }
    }
}
