/*
 * Shows stored files of one kind, chosen by the "listType" intent extra, and lets the user open,
 * delete or flash them. On creation the fragment binds its views and either rebuilds the list from
 * TuningFiles or, for a Step3 list with an access token, first runs a FlashSyncer sync that swaps
 * the list for a loading panel. The _cts field doubles as the loading flag: while it is set, item
 * clicks and the selection action mode are refused. Results from file viewers (request 0) and from
 * login (request 1) return through OnActivityResult and refresh the list or restart the sync. The
 * nested callback drives multi-select deletion and flashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;

[Activity(Label = "My files")]
internal class MyFilesActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(MyFilesFragment);

    class MyFilesFragment : FileSharingHostBase<MyFilesActivity>
    {
        const int delete_id = 0;
        const int share_id = 1;

        /// <summary>
        /// Raw resource identifiers passed to SetContentView, FindViewById and menu inflation, and
        /// compared with clicked menu item ids; each must equal the value the app's resources
        /// define, or view lookups return null and menu clicks match no action.
        /// </summary>
        const int my_files_layout = 2131296257;
        const int toolbar_id = 2131165417;
        const int list_view_id = 2131165303;
        const int empty_view_id = 2131165330;
        const int loading_layout_id = 2131165360;
        const int loading_status_id = 2131165401;
        const int flash_files_menu = 2131361792;
        const int files_menu = 2131361793;
        const int delete_action_id = 2131165266;
        const int flash_action_id = 2131165393;

        LogEntryAdapter adapter;

        CancellationTokenSource _cts;

        ListView listView;
        TextView empty;

        LinearLayout loadingLayout;
        TextView loadingStatus;

        ProcessingStep myFileType;

        /// <summary>
        /// These are plain instance fields and are not written to the Bundle; SetToolbarTitle and
        /// OnSaveState fill them, and OnCreateWithState reads them back when the activity is not a
        /// fresh start.
        /// </summary>
        string lastLoadingText;
        bool lastLoadingIsError;
        bool isListViewVisible;
        bool isEmptyViewVisible;
        bool isLoadingViewVisible;
        string lastLoadingStatus;

        /// <summary>
        /// True from the moment getFiles creates its token source until its cleanup clears it, so
        /// it covers the whole sync including the final list rebuild.
        /// </summary>
        bool isLoading { get => _cts != null; }
        ListView ListView { get => listView; set => listView = value; }
        TextView EmptyView { get => empty; set => empty = value; }
        LinearLayout LoadingLayout { get => loadingLayout; set => loadingLayout = value; }
        TextView LoadingStatus { get => loadingStatus; set => loadingStatus = value; }
        ProcessingStep MyFileType { get => myFileType; set => myFileType = value; }
        /// <summary>
        /// Step3 files can only be flashed and every other kind can only be deleted; the two flags
        /// are always opposite.
        /// </summary>
        bool CanDelete { get => MyFileType != ProcessingStep.Step3; }
        bool CanFlash { get => MyFileType == ProcessingStep.Step3; }

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();

            // Read only on first creation and then kept on the fragment across recreations; a
            // missing extra falls back to Step0.
            MyFileType = (ProcessingStep)Activity.Intent.GetIntExtra("listType", (int)ProcessingStep.Step0);
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(my_files_layout);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(toolbar_id));
            Activity.Title = Activity.Intent.GetStringExtra("folderFilter");

            ListView = Activity.FindViewById<ListView>(list_view_id);
            EmptyView = Activity.FindViewById<TextView>(empty_view_id);
            LoadingLayout = Activity.FindViewById<LinearLayout>(loading_layout_id);
            LoadingStatus = Activity.FindViewById<TextView>(loading_status_id);

            // A fresh start shows an empty list area and blank subtitle; otherwise the visibility
            // flags and texts captured in OnSaveState are restored.
            if (Activity.IsFreshStart)
            {
                SetToolbarTitle("", false);
                ListView.Visibility = ViewStates.Visible;
                EmptyView.Visibility = ViewStates.Invisible;
                LoadingLayout.Visibility = ViewStates.Invisible;
                LoadingStatus.Text = "";
            }
            else
            {
                SetToolbarTitle(lastLoadingText, lastLoadingIsError);
                ListView.Visibility = isListViewVisible ? ViewStates.Visible : ViewStates.Invisible;
                EmptyView.Visibility = isEmptyViewVisible ? ViewStates.Visible : ViewStates.Invisible;
                LoadingLayout.Visibility = isLoadingViewVisible ? ViewStates.Visible : ViewStates.Invisible;
                LoadingStatus.Text = lastLoadingStatus;
            }

            SetUpListViewMultiselecting();

            ListView.ItemClick += lvWorklogs_ItemClick;

            // Only Step3 lists sync with the server; every other kind is rebuilt from local
            // storage at once.
            if (MyFileType != ProcessingStep.Step3)
            {
                RefreshList();
                return;
            }

            // On a fresh start the sync runs only when an access token exists; without one the
            // error subtitle is shown and the local list is loaded. After recreation a sync still
            // running rebuilds the list itself when it ends, so RefreshList is skipped while
            // loading.
            if (Activity.IsFreshStart)
            {
                if (LoggingPreferencesManager.Instance.Settings.Account.AccessToken != null)
                {
                    TaskExtensions.Forget(getFiles());
                    return;
                }

                SetToolbarTitle(ResourceText.GetString(845902), true);
                RefreshList();
            }
            else if (!isLoading)
            {
                RefreshList();
            }
        }

        protected override void OnSaveState(Bundle outState)
        {
            base.OnSaveState(outState);

            // Visibility and status text are captured so a recreated activity shows the same
            // panel, such as the loading layout in the middle of a sync.
            isListViewVisible = ListView.Visibility == ViewStates.Visible;
            isEmptyViewVisible = EmptyView.Visibility == ViewStates.Visible;
            isLoadingViewVisible = LoadingLayout.Visibility == ViewStates.Visible;
            lastLoadingStatus = LoadingStatus.Text;
        }

        protected override void OnFinalDestroy()
        {
            // Any sync still running is cancelled when the screen finishes; the cancelled
            // task then reaches the shared cleanup below and rebuilds the list.
            _cts?.Cancel();
            base.OnFinalDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Request 0 comes from a file viewer opened by an item click; the list is reloaded
            // only when it returns Result.FirstUser, and other results leave it unchanged.
            if (requestCode == 0)
            {
                if (resultCode == Result.FirstUser)
                {
                    RefreshList();
                }
            }
            else if (requestCode == 1 && resultCode == Result.Ok)
            {
                TaskExtensions.Forget(getFiles());
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        private void SetToolbarTitle(string newSubtitle, bool isError = false)
        {
            var color = isError ? Android.Graphics.Color.Red : Android.Graphics.Color.LightGray;
            var sb = new SpannableString(newSubtitle);
            // The colour span covers the whole text; with an empty string it spans 0 to 0 and the
            // subtitle is blank. The text and error flag are recorded for restoring after
            // recreation.
            sb.SetSpan(new Android.Text.Style.ForegroundColorSpan(color), 0, newSubtitle.Length, 0);
            Activity.ActionBar.SubtitleFormatted = sb;

            lastLoadingText = newSubtitle;
            lastLoadingIsError = isError;
        }

        private void UpdateMyFilesList()
        {
            // A new adapter replaces the previous one on every call, so the list mirrors what
            // TuningFiles currently returns for this kind.
            LoaderSettings[] files = TuningFiles.ListFiles(MyFileType);
            IEnumerable<LogEntryItem> items = files.Select(x => new LogEntryItem(x));

            adapter = new LogEntryAdapter(Activity, items);
            ListView.Adapter = adapter;
        }

        /// <summary>
        /// Multi-select mode is enabled when the file type allows deleting or flashing.
        /// </summary>
        private void SetUpListViewMultiselecting()
        {
            if (!CanDelete && !CanFlash) return;

            ListView.ChoiceMode = ChoiceMode.MultipleModal;
            ListView.SetMultiChoiceModeListener(new MultiChoiceModeCallback(this));
        }

        private void UpdateList()
        {
            // Exactly one of the list and the empty view ends up visible; adapter must already
            // have been set by UpdateMyFilesList.
            bool hasItems = adapter.Count != 0;
            ListView.Visibility = hasItems ? ViewStates.Visible : ViewStates.Invisible;
            EmptyView.Visibility = hasItems ? ViewStates.Invisible : ViewStates.Visible;
        }

        private void lvWorklogs_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Clicks are ignored during a sync, because the RefreshList at its end replaces the
            // adapter.
            if (isLoading) return;

            var item = adapter[e.Position];

            Type targetActivity;
            // The target screen follows the item's own step, not the list's; for example a Step4
            // item opens RomDumpActivity and a Step5 item opens ProgrammingLogActivity. Any other
            // value throws.
            switch (item.Source.Source)
            {
                case ProcessingStep.Step0:
                    targetActivity = typeof(DataLogFileActivity);
                    break;
                case ProcessingStep.Step1:
                    targetActivity = typeof(PerformanceResultsActivity);
                    break;
                case ProcessingStep.Step2:
                    targetActivity = typeof(DtcFileActivity);
                    break;
                case ProcessingStep.Step3:
                    targetActivity = typeof(FlashFileActivity);
                    break;
                case ProcessingStep.Step5:
                    targetActivity = typeof(ProgrammingLogActivity);
                    break;
                case ProcessingStep.Step4:
                    targetActivity = typeof(RomDumpActivity);
                    break;
                default:
                    throw new Exception(ResourceText.GetString(845868));
            }

            var intent = new Intent(Activity, targetActivity);
            intent.PutExtra(ResourceText.GetString(845843), item.Source.Name);
            intent.PutExtra(ResourceText.GetString(845834), item.Source.IsReadOnly);
            // Request code 0 routes the viewer's result to OnActivityResult.
            Activity.StartActivityOnce(intent, 0);
        }

        async Task getFiles()
        {
            // Creating the token source first turns isLoading on before any await, so clicks and
            // action modes stay blocked for the whole sync.
            _cts = new CancellationTokenSource();

            ListView.Visibility = ViewStates.Invisible;
            LoadingLayout.Visibility = ViewStates.Visible;

            try
            {
                var syncer = new FlashSyncer(TuningFiles.LogFilesDirectory, LoggingPreferencesManager.Instance.Settings.Account.AccessToken)
                {
                    DateFormat = ResourceText.GetString(846320)
                };

                // Progress<T> posts each report to the context captured when it is constructed,
                // here the caller's, so loggedInOutputProgress can update the status view.
                await syncer.SynchronizeAsync(_cts.Token, new Progress<NamedValue>(loggedInOutputProgress));

                // Success clears any earlier error subtitle.
                SetToolbarTitle("", false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (UnauthorizedException)
            {
                SetToolbarTitle(ResourceText.GetString(846308), true);

                // Request code 1 ties the login result back to this screen; OnActivityResult
                // restarts the sync only when that login returns Ok.
                Intent intent = new Intent(Activity, typeof(LoginActivity));
                intent.PutExtra(ResourceText.GetString(846282), true);
                Activity.StartActivityOnce(intent, 1);
            }
            catch (Exception e)
            {
                // Any other failure shows the same error subtitle and is reported, so the cleanup
                // below also runs after unexpected errors.
                SetToolbarTitle(ResourceText.GetString(846308), true);
                Diagnostics2.ReportException(e, null);
            }

            // Cleanup restores the list, reloads local files whatever the outcome, and only then
            // clears _cts to end the loading state.
            LoadingLayout.Visibility = ViewStates.Invisible;
            ListView.Visibility = ViewStates.Visible;
            RefreshList();
            _cts = null;
        }

        private void loggedInOutputProgress(NamedValue progress)
        {
            // Only the progress name is shown; the report's value is not used here.
            LoadingStatus.Text = progress.Name;
        }

        private void RefreshList()
        {
            UpdateMyFilesList();
            UpdateList();
        }

        private class MultiChoiceModeCallback : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
        {
            /// <summary>
            /// The owning fragment supplies the file kind, the loading flag, the list view and the
            /// adapter.
            /// </summary>
            private readonly MyFilesFragment owner;

            private MyFilesFragment Owner { get => owner; }

            public MultiChoiceModeCallback(MyFilesFragment owner)
            {
                this.owner = owner;
            }

            public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            {
                int id = item.ItemId;
                if (id == delete_action_id)
                {
                    DeleteSelected();
                }
                else if (id == flash_action_id)
                {
                    FlashSelected();
                }

                // Whichever action ran, or none matched, the action mode is finished and the
                // contextual bar closes.
                mode.Finish();
                return true;
            }

            public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            {
                // Returning false stops the action mode from starting, so no selection can begin
                // while a sync is loading.
                if (Owner.isLoading) return false;

                // Step3 lists get the flash menu and the other kinds the delete menu.
                switch (Owner.MyFileType)
                {
                    case ProcessingStep.Step3:
                        mode.MenuInflater.Inflate(flash_files_menu, menu);
                        break;
                    case ProcessingStep.Step0:
                    case ProcessingStep.Step1:
                    case ProcessingStep.Step2:
                    case ProcessingStep.Step4:
                    case ProcessingStep.Step5:
                        mode.MenuInflater.Inflate(files_menu, menu);
                        break;
                }

                UpdateTitle(mode);
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
            }

            public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
            {
                UpdateTitle(mode);
            }

            public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
            {
                return true;
            }

            private void UpdateTitle(ActionMode mode)
            {
                // The title is a ResourceText format string filled with the checked count,
                // recomputed on creation and on every check change; selecting three rows passes 3.
                mode.Title = string.Format(ResourceText.GetString(845830), Owner.ListView.CheckedItemCount);
            }

            private IEnumerable<LogEntryItem> GetCheckedItems()
            {
                LogEntryAdapter adapter = Owner.adapter;
                AbsListView listView = Owner.ListView;

                // ToArray takes a snapshot of the checked items, so DeleteSelected can remove them
                // from the adapter while looping without indices shifting under the query.
                return Enumerable.Range(0, adapter.Count)
                    .Where(i => listView.IsItemChecked(i))
                    .Select(i => adapter[i])
                    .ToArray();
            }

            private void DeleteSelected()
            {
                LogEntryAdapter adapter = Owner.adapter;
                // Each file is deleted from storage and then from the adapter, so the list shrinks
                // without a full reload; UpdateList then shows the empty view if nothing remains.
                foreach (LogEntryItem item in GetCheckedItems())
                {
                    TuningFiles.DeleteFile(item.Source);
                    adapter.Remove(item);
                }

                Owner.UpdateList();
            }

            private void FlashSelected()
            {
                // Items already loaded are skipped; with three checked rows of which one is
                // loaded, two files go to FlashFiles. If none remain, nothing happens.
                LoaderSettings[] files = GetCheckedItems()
                    .Where(x => !x.IsLoaded)
                    .Select(x => x.Source)
                    .ToArray();

                if (files.Count() == 0) return;

                Owner.FlashFiles(files);
            }
        }
    }
}
