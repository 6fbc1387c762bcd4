/*
 * Lists the flash files that match the selected ECU type. Tapping a row opens a flash screen, and
 * a row's detail action opens a details screen. On a fresh start with an access token, the screen
 * first runs a cloud sync behind a progress panel whose text follows the sync's reports, then
 * rebuilds the list; without a token it sets a red subtitle and shows local files. View visibility
 * and subtitle state are kept in fields so OnCreateWithState can reapply them after recreation,
 * and a non-null m_Hud marks a running sync.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;

[Activity(Label="Flash files")]
class FlashFileListActivity : PresenterActivity
{
    /// <summary>
    /// Tells the base activity which presenter type to host, here the nested screen below.
    /// </summary>
    protected override Type PresenterType
    {
        get
        {
            return typeof(FlashFileScreen);
        }
    }

    private class FlashFileScreen : ActivityHostBase<FlashFileListActivity>
    {
        //
        // Constants
        //

        private const int RequestFlash = 0;
        /// <summary>
        /// Request codes passed to StartActivityOnce and matched again in OnActivityResult to
        /// decide what to do with each result.
        /// </summary>
        private const int RequestLogin = 1;

        //
        // Fields
        //

        private QuickListAdapter m_FlashFileAdapter;
        /// <summary>
        /// Non-null only while InvokeCloudApi is running; IsSyncing reads it and OnFinalDestroy
        /// cancels through it.
        /// </summary>
        private CancellationTokenSource m_Hud;
        private TextView m_StatusTextView;
        private ListView m_ListView;
        private LinearLayout m_ProgressLinearLayout;
        private TextView m_ProgressTextView;
        private EcuType m_EcuType;

        /// <summary>
        /// Last subtitle text and colour flag written by SetCloudState, reapplied to the new action
        /// bar when the activity is recreated.
        /// </summary>
        private string m_CloudStatus;
        private bool m_CloudWorking;
        /// <summary>
        /// Visibility snapshot taken in OnSaveState and restored in OnCreateWithState.
        /// </summary>
        private bool m_ShowingFiles;
        private bool m_ShowingStatus;
        private bool m_ShowingProgress;
        private string m_ProgressMessage;

        //
        // Properties
        //

        private TestRunner Runner
        {
            // Search on this runner supplies the candidate files that
            // UpdateListViewWithQuickListItemsFromFlashFiles filters.
            get { return (TestRunner)LoggingPreferencesManager.Instance.Device; }
        }

        private bool IsSyncing
        {
            get
            {
                return m_Hud != null;
            }
        }

        private TextView StatusTextView
        {
            get { return m_StatusTextView; }
            set { m_StatusTextView = value; }
        }

        private ListView ListView
        {
            get { return m_ListView; }
            set { m_ListView = value; }
        }

        private LinearLayout ProgressLinearLayout
        {
            get { return m_ProgressLinearLayout; }
            set { m_ProgressLinearLayout = value; }
        }

        private TextView ProgressTextView
        {
            get { return m_ProgressTextView; }
            set { m_ProgressTextView = value; }
        }

        private EcuType EcuType
        {
            get { return m_EcuType; }
            set { m_EcuType = value; }
        }

        //
        // Methods
        //

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.flash_file_list_loading);

            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));

            // The ECU type arrives as an int extra and becomes 0 when the extra is missing; the
            // list later needs exactly one catalog module of this type.
            EcuType = (EcuType)Activity.Intent.GetIntExtra(ResourceText.GetString(862348), 0);

            StatusTextView = Activity.FindViewById<TextView>(Resource.Id.ContentMessage);
            ListView = Activity.FindViewById<ListView>(Resource.Id.ListItems);

            //Progress dialog style for showing progress
            ProgressLinearLayout = Activity.FindViewById<LinearLayout>(Resource.Id.LoadingLayout);
            ProgressTextView = Activity.FindViewById<TextView>(Resource.Id.ProgressStatus);

            if (Activity.IsFreshStart)
            {
                SetCloudState("");

                ListView.Visibility = ViewStates.Visible;
                StatusTextView.Visibility = ViewStates.Invisible;
                ProgressLinearLayout.Visibility = ViewStates.Invisible;
                ProgressTextView.Text = "";
            }
            else
            {
                // On recreation the view state captured in OnSaveState and SetCloudState is
                // reapplied to the new views.
                SetCloudState(m_CloudStatus, m_CloudWorking);
                ListView.Visibility = m_ShowingFiles ? ViewStates.Visible : ViewStates.Invisible;
                StatusTextView.Visibility = m_ShowingStatus ? ViewStates.Visible : ViewStates.Invisible;
                ProgressLinearLayout.Visibility = m_ShowingProgress ? ViewStates.Visible : ViewStates.Invisible;
                ProgressTextView.Text = m_ProgressMessage;
            }

            // Attached on every creation, because each creation finds fresh views.
            ListView.ItemClick += ListView_ItemClick;

            if (Activity.IsFreshStart)
            {
                // With a token, the sync runs first and the list is built only when it finishes;
                // without one, the subtitle is shown red and local files are listed at once.
                if (LoggingPreferencesManager.Instance.Settings.Account.AccessToken != null)
                {
                    TaskExtensions.Forget(InvokeCloudApi());
                    return;
                }

                SetCloudState(ResourceText.GetString(862340), true);
                ShowFlashFiles();
            }
            else if (!IsSyncing)
            {
                // If a sync is still running after recreation, the list is left alone because
                // InvokeCloudApi calls ShowFlashFiles when it ends.
                ShowFlashFiles();
            }
        }

        protected override void OnSaveState(Bundle outState)
        {
            base.OnSaveState(outState);

            m_ShowingFiles = (ListView.Visibility == ViewStates.Visible);
            m_ShowingStatus = (StatusTextView.Visibility == ViewStates.Visible);
            m_ShowingProgress = (ProgressLinearLayout.Visibility == ViewStates.Visible);
            m_ProgressMessage = ProgressTextView.Text;
        }

        protected override void OnFinalDestroy()
        {
            // Any running sync is cancelled when the screen finishes. The cancelled sync still
            // falls through to hide the progress panel and rebuild the list.
            var cancellationTokenSource = m_Hud;
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
            }

            base.OnFinalDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == RequestFlash)
            {
                // Only Result.FirstUser from the flash screen rebuilds the list; any other result
                // leaves it unchanged.
                if (resultCode == Result.FirstUser)
                {
                    ShowFlashFiles();
                }
            }
            else if (requestCode == RequestLogin)
            {
                // A successful login starts the sync again with the new token.
                if (resultCode == Result.Ok)
                {
                    TaskExtensions.Forget(InvokeCloudApi());
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void SetCloudState(string state, bool showProgress = false)
        {
            // showProgress selects red, otherwise light grey; the span covers the whole string, so
            // an empty state gives a zero-length span.
            Color color = showProgress ? Color.Red : Color.LightGray;

            SpannableString text = new SpannableString(state);
            text.SetSpan(new ForegroundColorSpan(color), 0, state.Length, 0);

            Activity.ActionBar.SubtitleFormatted = text;
            m_CloudStatus = state;
            m_CloudWorking = showProgress;
        }

        private void UpdateListViewWithQuickListItemsFromFlashFiles()
        {
            // Single throws if no module or more than one module has this EcuType; TryGetValue
            // leaves label null when the definition has no entry.
            EcuDefinition foundDefinition = LoggingPreferencesManager.Instance.Catalog.Modules.Single(x => x.EcuType == EcuType);

            string label;
            LoggingPreferencesManager.Instance.CalibrationIds.TryGetValue(foundDefinition, out label);

            // Search results are filtered by the selected name, and each match becomes a row; a
            // new adapter replaces the old one on every call.
            QuickListItem[] quickList = TuningFiles.ListMatchingFiles(Runner.Search(foundDefinition, label), LoggingPreferencesManager.Instance.SelectedName).Select(x => ConvertFlashFileInfoToQuickListItem(x)).ToArray();

            m_FlashFileAdapter = new QuickListAdapter(Activity, quickList);
            ListView.Adapter = m_FlashFileAdapter;
        }

        private QuickListItem ConvertFlashFileInfoToQuickListItem(LoaderSettings flashFile)
        {
            //name, value pairs
            string name, value;
            TuningFiles.ExtractFileInfo(flashFile, out name, out value);

            // The flash file is stored as the row's Tag so both click handlers can read it back.
            return new QuickListNameValueInfo(name, value, OnFlashFileDetailsClicked, flashFile);
        }

        private void OnFlashFileDetailsClicked(object sender, EventArgs e)
        {
            // The sender is the row built in ConvertFlashFileInfoToQuickListItem, so its Tag holds
            // the LoaderSettings.
            LoaderSettings flashFile = (LoaderSettings)((QuickListItem)sender).Tag;

            Intent intent;

            intent = new Intent(Activity, typeof(FlashFileActivity));
            intent.PutExtra(ResourceText.GetString(862306), flashFile.Name);
            intent.PutExtra(ResourceText.GetString(862301), flashFile.IsReadOnly);
            Activity.StartActivityOnce(intent);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the current adapter. The flash screen is started with
            // RequestFlash so its result comes back through OnActivityResult.
            LoaderSettings flashfile = (LoaderSettings)m_FlashFileAdapter[e.Position].Tag;

            Intent intent;

            intent = new Intent(Activity, typeof(FlashActivity));
            intent.PutExtra(ResourceText.GetString(862272), (int)EcuType);
            intent.PutExtra(ResourceText.GetString(862281), flashfile.Name);
            Activity.StartActivityOnce(intent, RequestFlash);
        }

        private void ShowNoFilesAvailable()
        {
            // An empty adapter hides the list and shows the status text; any rows do the reverse.
            bool hasFiles = m_FlashFileAdapter.Count != 0;
            ListView.Visibility = hasFiles ? ViewStates.Visible : ViewStates.Invisible;
            StatusTextView.Visibility = hasFiles ? ViewStates.Invisible : ViewStates.Visible;
        }

        private async Task InvokeCloudApi()
        {
            // Set before the first await, so IsSyncing is already true if the activity is
            // recreated during the sync.
            m_Hud = new CancellationTokenSource();

            ListView.Visibility = ViewStates.Invisible;
            ProgressLinearLayout.Visibility = ViewStates.Visible;

            try
            {
                FlashSyncer syncer = new FlashSyncer(TuningFiles.LogFilesDirectory, LoggingPreferencesManager.Instance.Settings.Account.AccessToken)
                {
                    DateFormat = ResourceText.GetString(862264)
                };

                // Progress<T> created here posts OnSyncProgress back to the captured
                // synchronization context, so the text view is updated on that context.
                await syncer.SynchronizeAsync(m_Hud.Token, new Progress<NamedValue>(OnSyncProgress));

                // The subtitle is cleared only when the sync completes without throwing.
                SetCloudState("");
            }
            catch (OperationCanceledException)
            {
            }
            catch (UnauthorizedException)
            {
                // On UnauthorizedException a red subtitle is set and the login screen opens with
                // RequestLogin; a Result.Ok from it restarts the sync.
                SetCloudState(ResourceText.GetString(862252), true);

                Intent intent = new Intent(Activity, typeof(LoginActivity));
                intent.PutExtra(ResourceText.GetString(862226), true);
                Activity.StartActivityOnce(intent, RequestLogin);
            }
            catch (Exception exception)
            {
                SetCloudState(ResourceText.GetString(862252), true);

                Diagnostics2.ReportException(exception, null);
            }

            // Reached after success, cancellation and every caught error alike: the panel is
            // hidden, the list is rebuilt from whatever files exist, and then m_Hud is cleared.
            ProgressLinearLayout.Visibility = ViewStates.Invisible;
            ListView.Visibility = ViewStates.Visible;
            ShowFlashFiles();

            m_Hud = null;
        }

        private void OnSyncProgress(NamedValue progress)
        {
            // Only the name part of each progress report is shown.
            ProgressTextView.Text = progress.Name;
        }

        private void ShowFlashFiles()
        {
            // The list must be rebuilt first because ShowNoFilesAvailable reads the new adapter's
            // Count.
            UpdateListViewWithQuickListItemsFromFlashFiles();
            ShowNoFilesAvailable();
        }
    }
}
