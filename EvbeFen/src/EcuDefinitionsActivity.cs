/*
 * Shows when the ECU definitions were last updated and lets the user check for newer ones with a
 * button that becomes a cancel button while a check runs. The nested screen finds its views in
 * OnCreateWithState. On a later create it restores progress, message and button state from fields
 * filled in OnSaveState, not from the bundle, so this relies on the same screen object outliving
 * the activity. A click either starts RefreshDefinitions without awaiting it, or cancels the
 * running one. The refresh's finally block always resets the busy flags and controls.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

[Activity(Label = "ECU definitions")]
class EcuDefinitionsActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(EcuDefinitionsScreen);

    private class EcuDefinitionsScreen : ActivityHostBase<EcuDefinitionsActivity>
    {
        TextView definitionDateView;
        ProgressBar progressBar;
        TextView msgBox;
        Button refreshBtn;

        /// <summary>
        /// Snapshot of the UI taken in OnSaveState and reapplied when the activity is not freshly
        /// started.
        /// </summary>
        ViewStates prevProgressViewState;
        ViewStates prevMessageViewState;
        string prevRefreshText;
        string prevMessageText;
        CancellationTokenSource tokenSource;
        /// <summary>
        /// True from the start of RefreshDefinitions until its finally block, so the button click
        /// knows whether to cancel or to start.
        /// </summary>
        bool isRefresing = false;

        protected override void OnCreateWithState(Bundle bundle)
        {
            base.OnCreateWithState(bundle);

            Activity.SetContentView(Resource.Layout.act_definitions);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

            definitionDateView = Activity.FindViewById<TextView>(Resource.Id.txt_defenition_date);
            progressBar = Activity.FindViewById<ProgressBar>(Resource.Id.prog_bar);
            msgBox = Activity.FindViewById<TextView>(Resource.Id.txt_msg_box);
            refreshBtn = Activity.FindViewById<Button>(Resource.Id.btn_ecu_update);

            UpdateVersionInfo();

            // A fresh start hides the progress bar and message; otherwise the values saved earlier
            // are put back.
            if (Activity.IsFreshStart)
            {
                progressBar.Visibility = ViewStates.Invisible;
                msgBox.Visibility = ViewStates.Invisible;
            }
            else
            {
                progressBar.Visibility = prevProgressViewState;
                msgBox.Visibility = prevMessageViewState;
                msgBox.Text = prevMessageText;
                refreshBtn.Text = prevRefreshText;
            }
            refreshBtn.Click += OnCheckForUpdateClicked;
        }
        protected override void OnSaveState(Bundle bundle)
        {
            base.OnSaveState(bundle);
            prevProgressViewState = progressBar.Visibility;
            prevRefreshText = refreshBtn.Text;
            prevMessageText = msgBox.Text;
            prevMessageViewState = msgBox.Visibility;
        }
        void OnCheckForUpdateClicked(object sender, EventArgs e)
        {
            if (isRefresing)
            {
                // This only signals the token; the flags and button text are reset by the finally
                // block in RefreshDefinitions.
                tokenSource.Cancel();
                return;
            }
            // The task is not awaited here; RefreshDefinitions catches its own exceptions and
            // shows them in a dialog.
            TaskExtensions.Forget(RefreshDefinitions());
        }
        private async Task RefreshDefinitions()
        {
            try
            {
                isRefresing = true;
                IsBusy = true;

                // A new source is made for each refresh, so a cancel from an earlier run does not
                // carry over.
                tokenSource = new CancellationTokenSource();
                progressBar.Visibility = ViewStates.Visible;
                msgBox.Visibility = ViewStates.Invisible;
                refreshBtn.Text = AppResources.btn_cancel;

                Trace.TraceInformation("Update Triggered");
                var result = await LoggingPreferencesManager.Instance.CheckForUpdateAsync(tokenSource.Token);
                // A true result gives the "refreshed" message and false gives the "not refreshed"
                // one, each ending in a newline.
                var finalMessage = result ? $"{AppResources.msg_list_refresh}\n" :
                                     $"{AppResources.msg_list_not_refreshed}\n";
                Trace.TraceInformation(finalMessage);

                msgBox.Text = finalMessage;
                msgBox.Visibility = ViewStates.Visible;
                UpdateVersionInfo();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Refreshing definitions error: {ex.Message}");
                new AlertDialog.Builder(Activity)
                    .SetTitle("Definition Download Error")
                    .SetMessage(ex.Message)
                    .Show();
            }
            finally
            {
                // Runs on success or failure, returning the button to its check-for-update label
                // and clearing both busy flags.
                progressBar.Visibility = ViewStates.Invisible;
                refreshBtn.Text = AppResources.btn_check_for_update;
                isRefresing = false;
                IsBusy = false;
            }
        }
        private void UpdateVersionInfo()
        {
            var lastDate = LoggingPreferencesManager.Instance.Settings.LastResourceUpdate;
            // DateTime.MinValue means no update has been recorded, so the "unknown" text is shown
            // instead of a date.
            if (lastDate != DateTime.MinValue)
                definitionDateView.Text = lastDate.ToString();
            else
                definitionDateView.Text = AppResources.msg_last_refresh_unknown;
        }
    }
}
