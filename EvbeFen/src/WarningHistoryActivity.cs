/*
 * Shows a list of warning flags read from a transmission controller and lets the user clear them.
 * The nested presenter handles the activity's lifecycle callbacks. On a fresh start it inflates
 * the layout and starts an asynchronous read, which builds one name/value row per flag and binds
 * the rows to the list. On a later creation it rebinds rows already held in its fields instead of
 * reading again. The Clear menu item resets the controller, then starts the same read so the list
 * shows the state after the reset.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using System;
using System.Threading.Tasks;
using static ResourceText;

[Android.App.ActivityAttribute(Label = "Warning history")]
internal class WarningHistoryActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(WarningHistoryPresenter);

    private class WarningHistoryPresenter
        : ActivityHostBase<WarningHistoryActivity>
    {
        /// <summary>
        /// The toolbar and the reader are set up before the branch, so both the fresh-start path
        /// and the rebind path have them.
        /// </summary>
        protected override void OnCreateWithState(Bundle hik)
        {
            base.OnCreateWithState(hik);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
            // This cast throws if the current device is not an TcmDataReader.
            EcuReader = (TcmDataReader)LoggingPreferencesManager.Instance.Device;
            // The read is started but not awaited, so the list stays empty until it finishes and
            // sets the adapter.
            if (Activity.IsFreshStart)
            {
                Activity.SetContentView(Resource.Layout.warning_history);
                listView = Activity.FindViewById<ListView>(Resource.Id.ListItems);
                TaskExtensions.Forget(LoadWarningsAsync());
                return;
            }
            // Items is null while an earlier read is unfinished or after it has failed, and then
            // nothing is bound. Otherwise the rows from that read are shown again without another
            // round trip to the device.
            if (items != null)
            {
                ((AdapterView<IListAdapter>)listView).Adapter = new QuickListAdapter(Activity, items);
            }
        }

        /// <summary>
        /// Adds the clear menu, which supplies the MenuClear item handled below.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu hkj)
        {
            ((Android.App.Activity)Activity).MenuInflater.Inflate(Resource.Menu.clear_menu, hkj);
            return base.OnCreateOptionsMenu(hkj);
        }

        public override bool OnOptionsItemSelected(IMenuItem hlg)
        {
            int itemId = hlg.ItemId;

            int num = Resource.Id.MenuClear;

            // Returning true marks the tap as handled. The reset runs in the background and
            // reports its own errors.
            if (itemId == num)
            {
                TaskExtensions.Forget(ClearAndReloadAsync());
                return true;
            }
            return base.OnOptionsItemSelected(hlg);
        }

        /// <summary>
        /// Each of the thirteen rows pairs a label with one of two shared value strings, chosen by
        /// whether the matching flag is set. For example, if Flag3 is true, its row gets the same
        /// value text as every other set flag. On any exception the message is shown, and the list
        /// keeps its earlier adapter, if there is one.
        /// </summary>
        private async Task LoadWarningsAsync()
        {
            try
            {
                Activity.ShowProgress(null, -1);
                WarningSummaryFlags legacyWarningSummary = await EcuReader.ReadStatusFlagsAsync();
                items = new QuickListItem[]
                {
                    new QuickListNameValue(ResourceText.GetString(858513), legacyWarningSummary.Flag1 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858492), legacyWarningSummary.Flag2 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858466), legacyWarningSummary.Flag3 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858440), legacyWarningSummary.Flag4 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858430), legacyWarningSummary.Flag5 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858404), legacyWarningSummary.Flag6 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(858378), legacyWarningSummary.Flag7 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859888), legacyWarningSummary.Flag8 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859878), legacyWarningSummary.Flag9 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859843), legacyWarningSummary.Flag10 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859828), legacyWarningSummary.Flag11 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859800), legacyWarningSummary.Flag12 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null),
                    new QuickListNameValue(ResourceText.GetString(859788), legacyWarningSummary.Flag13 ? ResourceText.GetString(858488) : ResourceText.GetString(858503), null)
                };

                ((AdapterView<IListAdapter>)listView).Adapter = new QuickListAdapter(Activity, items);
                // Progress is hidden only after the new adapter is in place.
                Activity.HideProgress();
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// The reset is awaited before reloading, so the read sees the cleared state. The reload is
        /// not awaited, so its failures are reported by the catch in LoadWarningsAsync rather than
        /// here.
        /// </summary>
        private async Task ClearAndReloadAsync()
        {
            try
            {
                Activity.ShowProgress(null, -1);
                await EcuReader.ResetEcuAsync();
                TaskExtensions.Forget(LoadWarningsAsync());
            }
            catch (Exception ex)
            {
                Activity.ShowErrorMessage(ex.Message);
            }
        }

        /// <summary>
        /// Kept between calls to OnCreateWithState so that a later creation can rebind the list
        /// without looking up the view again.
        /// </summary>
        private ListView listView;

        private QuickListItem[] items;

        /// <summary>
        /// Reassigned from the logging preferences each time OnCreateWithState runs.
        /// </summary>
        private TcmDataReader ecuReader;

        private TcmDataReader EcuReader
        {
            get => ecuReader;
            set => ecuReader = value;
        }
    }
}
