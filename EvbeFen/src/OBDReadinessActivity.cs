/*
 * Shows a readiness table for the device held by the logging preferences, with two tabs that each
 * decide whether to show a list of item states or a single message. Creation finds the views,
 * subscribes to the monitor's StatusChanged event on a fresh start, then draws the tabs and
 * content. Tab clicks and status events both end in updateContent, which picks the message or the
 * list from the monitor's flags. Each list row is built from a status item's Primary or Secondary
 * state, depending on the tab.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Content.PM;

using EvbeFen.Android;

[Activity(Label = "OBD Readiness")]
internal class ObdReadinessActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(ObdReadinessPresenter);

    private class ObdReadinessPresenter : ActivityHostBase<ObdReadinessActivity>
    {
        private const int LayoutId = 2131296333;
        private const int ToolbarId = 2131165417;
        private const int ContentMessageId = 2131165330;
        private const int TabInitialPageId = 2131165394;
        private const int ReadinessListId = 2131165303;
        private const int TabConfirmedTestsId = 2131165412;
        private const int UnknownImage = 2131099715;
        private const int NormalImage = 2131099716;
        private const int ActiveImage = 2131099717;

        /// <summary>
        /// Selected tab: 0 is the initial page and 1 is confirmed tests. It starts at 0, so the
        /// initial page is selected on creation.
        /// </summary>
        private int _tabStatus;
        /// <summary>
        /// Latest event data from the monitor; it stays null until the first StatusChanged event
        /// arrives.
        /// </summary>
        private StatusMonitor.StatusChangedEventArgs _readinessStates;
        private QuickListItem[] quickList;

        private StatusMonitor Monitor { get; set; }
        private Button btnTabInitialPage { get; set; }
        private Button btnTabConfirmedTests { get; set; }
        private ListView listViewReadinessStatus { get; set; }
        private TextView idTextContentMessage { get; set; }

        /// <summary>
        /// Views are looked up before refreshTab and updateContent run, because both use them.
        /// Returning on a redirected launch skips all view setup. The monitor is read and
        /// subscribed only on a fresh start; otherwise Monitor stays null, and updateContent shows
        /// the no-content message.
        /// </summary>
        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            if (Activity.IsLaunchRedirected)
                return;

            Activity.SetContentView(LayoutId);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(ToolbarId));
            btnTabInitialPage = Activity.FindViewById<Button>(TabInitialPageId);
            btnTabConfirmedTests = Activity.FindViewById<Button>(TabConfirmedTestsId);
            listViewReadinessStatus = Activity.FindViewById<ListView>(ReadinessListId);
            idTextContentMessage = Activity.FindViewById<TextView>(ContentMessageId);

            if (Activity.IsFreshStart)
            {
                Monitor = (StatusMonitor)LoggingPreferencesManager.Instance.Device;
                if (Monitor != null)
                    Monitor.StatusChanged += OnReadinessStatesUpdated;
            }

            refreshTab();
            updateContent();
            btnTabInitialPage.Click += OnTabInititalPageClick;
            btnTabConfirmedTests.Click += onTabConfirmedTestsClick;
        }

        /// <summary>
        /// The handler is removed only when the activity is finishing, so destruction for any other
        /// reason leaves it attached.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (Activity.IsFinishing && Monitor != null)
                Monitor.StatusChanged -= OnReadinessStatesUpdated;

            base.OnDestroyed();
        }

        private void OnTabInititalPageClick(object sender, EventArgs e)
        {
            _tabStatus = 0;
            refreshTab();
            updateContent();
        }

        private void onTabConfirmedTestsClick(object sender, EventArgs e)
        {
            _tabStatus = 1;
            refreshTab();
            updateContent();
        }

        /// <summary>
        /// On tab 1, the confirmed-tests button gets the success tint with white text and the
        /// initial-page button gets light gray with black text. On tab 0 the two are swapped.
        /// </summary>
        private void refreshTab()
        {
            var confirmedTestsBackgroundColor = _tabStatus == 1 ? ResultColors.SuccessColor : Color.LightGray;
            var noConfirmedTestsBackgroundColor = _tabStatus == 1 ? Color.LightGray : ResultColors.SuccessColor;
            btnTabInitialPage.BackgroundTintList = ColorStateList.ValueOf(noConfirmedTestsBackgroundColor);
            btnTabInitialPage.SetTextColor(_tabStatus == 1 ? Color.Black : Color.White);
            btnTabConfirmedTests.BackgroundTintList = ColorStateList.ValueOf(confirmedTestsBackgroundColor);
            btnTabConfirmedTests.SetTextColor(_tabStatus == 1 ? Color.White : Color.Black);
        }

        /// <summary>
        /// The list is shown when the tab's flag is true: IsActive3 for tab 0 and IsFaulted for tab
        /// 1. When the flag is false, a message is shown instead. Any other tab value leaves the
        /// views as they are.
        /// </summary>
        private void updateContent()
        {
            if (Monitor == null)
            {
                noContent();
                return;
            }

            if (_tabStatus == 0)
            {
                if (Monitor.IsActive3)
                    phoneNotReadyTable();
                else
                    phoneReadyTable();
                return;
            }

            if (_tabStatus == 1)
            {
                if (Monitor.IsFaulted)
                    phoneNotReadyTable();
                else
                    phoneReadyTable();
            }
        }

        private void noContent()
        {
            idTextContentMessage.Text = ResourceText.GetString(867289);
            idTextContentMessage.Visibility = ViewStates.Visible;
            listViewReadinessStatus.Visibility = ViewStates.Invisible;
        }

        private void phoneReadyTable()
        {
            idTextContentMessage.Text = ResourceText.GetString(867276);
            idTextContentMessage.Visibility = ViewStates.Visible;
            listViewReadinessStatus.Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// If no event has arrived yet, the list is made visible but left unfilled.
        /// </summary>
        private void phoneNotReadyTable()
        {
            listViewReadinessStatus.Visibility = ViewStates.Visible;
            idTextContentMessage.Visibility = ViewStates.Invisible;

            if (_readinessStates == null)
                return;

            var showAll = _tabStatus == 1;

            // The first fill builds quickList and the adapter. Later fills overwrite quickList
            // entries in place and notify the adapter, so the row count stays the one set on the
            // first fill.
            if (listViewReadinessStatus.Adapter == null)
            {
                quickList = _readinessStates.Items.Select(rs => ApplyModelValues(rs, showAll)).ToArray();
                listViewReadinessStatus.Adapter = new QuickListAdapter(Activity, quickList);
                return;
            }

            for (int i = 0; i < quickList.Length; i++)
            {
                var readiness = _readinessStates.Items[i];
                quickList[i] = ApplyModelValues(readiness, showAll);
            }
            ((QuickListAdapter)listViewReadinessStatus.Adapter).NotifyDataSetChanged();
        }

        /// <summary>
        /// The confirmed-tests tab passes showAll as true and reads Secondary; the initial tab
        /// reads Primary. For example, a Secondary state of Unknown on tab 1 gives the unknown
        /// text, UnknownImage, and light gray name and value. A state outside the three cases gives
        /// an empty value and an icon of -1.
        /// </summary>
        private QuickListItem ApplyModelValues(StatusMonitor.StatusItem readinessStateModel, bool showAll)
        {
            var status = showAll ? readinessStateModel.Secondary : readinessStateModel.Primary;

            var (value, icon) = status switch
            {
                StatusMonitor.ItemState.Unknown => (ResourceText.GetString(867258), UnknownImage),
                StatusMonitor.ItemState.Normal => (ResourceText.GetString(867247), NormalImage),
                StatusMonitor.ItemState.Active => (ResourceText.GetString(867253), ActiveImage),
                _ => ("", -1),
            };

            return new QuickListImageNameValue(icon, readinessStateModel.Name, value, null)
            {
                NameColor = status == StatusMonitor.ItemState.Unknown ? Color.LightGray : Color.Black,
                ValueColor = status == StatusMonitor.ItemState.Unknown ? Color.LightGray : Color.Black
            };
        }

        /// <summary>
        /// Stores the event before redrawing, because phoneNotReadyTable reads the items from
        /// _readinessStates.
        /// </summary>
        private void OnReadinessStatesUpdated(object sender, StatusMonitor.StatusChangedEventArgs e)
        {
            _readinessStates = e;
            updateContent();
        }
    }
}
