/*
 * An Android screen that works with one ECU module, picked from the catalog by the type passed in
 * the intent, and shows progress, status and yes/no prompts. In read mode it runs a test on the
 * file named by the intent. In write mode it runs a session into a new timestamped file.
 * OnFirstCreate reads the intent extras once. OnCreateWithState binds the views and restores the
 * UI state that OnSaveState copied into the page's own properties. A button click passes version
 * and battery checks, then starts an operation fire-and-forget; BeginOperation and EndOperation
 * bracket the work, and confirmations from the runner wait in PendingConfirmation until answered
 * or dismissed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen;

[Activity]
internal class FlashActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(FlashPage);

    public FlashActivity()
    {
    }

    private class FlashPage : ActivityHostBase<FlashActivity>
    {
        /// <summary>
        /// Compared in IsBatteryCritical against the battery capacity percentage, and inserted into
        /// the battery warning text.
        /// </summary>
        private const int CriticalVoltage = 20;

        /// <summary>
        /// Taken from the "writeMode" extra; it picks the title, the button text, the back
        /// behaviour and which operation the button starts.
        /// </summary>
        private bool WriteMode
        {
            get; set;
        }

        private EcuType EcuType
        {
            get; set;
        }

        private string FilePath
        {
            get; set;
        }

        private string Message
        {
            get; set;
        }

        private Color MessageColor
        {
            get; set;
        }

        private int ProgressValue
        {
            get; set;
        }

        private bool ProgressIndeterminate
        {
            get; set;
        }

        private bool ProgressHidden
        {
            get; set;
        }

        private bool ButtonHidden
        {
            get; set;
        }

        private bool StatusHidden
        {
            get; set;
        }

        private bool TitleHidden
        {
            get; set;
        }

        /// <summary>
        /// Holds a runner prompt that is still unanswered, so a rebuilt view can show it again. It
        /// is cleared as soon as it is completed.
        /// </summary>
        private ConfirmationEventArgs PendingConfirmation
        {
            get; set;
        }

        /// <summary>
        /// A cast of the shared device, so it throws InvalidCastException whenever that device is
        /// not a TestRunner.
        /// </summary>
        private TestRunner Runner => (TestRunner)LoggingPreferencesManager.Instance.Device;

        private TextView TitleView
        {
            get; set;
        }

        private EvbeFen.Android.CircularProgressBar ProgressView
        {
            get; set;
        }

        private Button ActionButton
        {
            get; set;
        }

        private TextView StatusView
        {
            get; set;
        }

        private TextView MessageView
        {
            get; set;
        }

        public FlashPage()
        {
        }

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();
            // The extras are read only on the first creation. Later rebuilds reuse the stored
            // values instead of reading the intent again.
            WriteMode = Activity.Intent.GetBooleanExtra("writeMode", false);
            // A missing extra gives 0, which is cast to EcuType as is. RunTestAsync and
            // RecordSessionAsync use it to find exactly one matching module.
            EcuType = (EcuType)Activity.Intent.GetIntExtra("ecuType", 0);
            FilePath = Activity.Intent.GetStringExtra("filePath");
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.ActivityConnect);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

            MessageView = Activity.FindViewById<TextView>(Resource.Id.messageView);
            ProgressView = Activity.FindViewById<EvbeFen.Android.CircularProgressBar>(Resource.Id.progressView);
            ActionButton = Activity.FindViewById<Button>(Resource.Id.cancelButton);
            StatusView = Activity.FindViewById<TextView>(Resource.Id.statusView);
            TitleView = Activity.FindViewById<TextView>(Resource.Id.titleView);

            Activity.Title = WriteMode ? Activity.GetString(Resource.String.titleConnectWrite) : Activity.GetString(Resource.String.titleConnectRead);
            // The same button serves both modes, so only its label depends on WriteMode.
            ActionButton.Text = WriteMode ? Activity.Resources.GetText(Resource.String.cancelWrite) : Activity.Resources.GetText(Resource.String.cancelRead);

            // A fresh start shows the idle screen; otherwise the state saved by OnSaveState is
            // restored, including keeping the screen on if an operation is still running.
            if (Activity.IsFreshStart)
            {
                MessageView.Text = Activity.Resources.GetText(Resource.String.evidenceInterfaceRequired);
                ProgressView.Value = 0;
                ProgressView.IsIndeterminate = true;
                ProgressView.Visibility = ViewStates.Invisible;
                ActionButton.Visibility = ViewStates.Visible;
                StatusView.Visibility = ViewStates.Visible;
                TitleView.Visibility = ViewStates.Invisible;
            }
            else
            {
                MessageView.Text = Message;
                MessageView.SetTextColor(MessageColor);
                ProgressView.Value = ProgressValue;
                ProgressView.IsIndeterminate = ProgressIndeterminate;
                ProgressView.Visibility = ProgressHidden ? ViewStates.Invisible : ViewStates.Visible;
                ActionButton.Visibility = ButtonHidden ? ViewStates.Invisible : ViewStates.Visible;
                StatusView.Visibility = StatusHidden ? ViewStates.Invisible : ViewStates.Visible;
                TitleView.Visibility = TitleHidden ? ViewStates.Invisible : ViewStates.Visible;

                if (IsBusy)
                    Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }

            // The handler is attached on every view creation, because each rebuild gets a new
            // button instance.
            ActionButton.Click += ActionButtonClicked;

            // A prompt raised before the rebuild would otherwise have no dialog on screen and
            // could never be answered.
            if (PendingConfirmation != null)
                ShowConfirmation(PendingConfirmation);
        }

        protected override void OnSaveState(Bundle savedInstanceState)
        {
            base.OnSaveState(savedInstanceState);

            // Copies the live view state into properties instead of the Bundle. OnCreateWithState
            // reads these back when IsFreshStart is false.
            Message = MessageView.Text;
            MessageColor = new Color(MessageView.TextColors.DefaultColor);
            ProgressValue = ProgressView.Value;
            ProgressIndeterminate = ProgressView.IsIndeterminate;
            ProgressHidden = ProgressView.Visibility == ViewStates.Invisible;
            ButtonHidden = ActionButton.Visibility == ViewStates.Invisible;
            StatusHidden = StatusView.Visibility == ViewStates.Invisible;
            TitleHidden = TitleView.Visibility == ViewStates.Invisible;
        }

        public override bool HandleBackPressed()
        {
            // The button is hidden while an operation runs and stays hidden after a successful
            // read test, since only the error paths show it again. In read mode, Back then returns
            // to EcuConnectActivity with ClearTop instead of the default handling.
            if (ActionButton.Visibility == ViewStates.Invisible && !WriteMode)
            {
                var intent = new Intent(Activity, typeof(EcuConnectActivity));
                intent.SetFlags(ActivityFlags.ClearTop);
                Activity.StartActivityOnce(intent);
                return true;
            }

            return base.HandleBackPressed();
        }

        private void ActionButtonClicked(object sender, EventArgs e)
        {
            if (!WriteMode)
            {
                // In read mode a changed version sends the user to the communication test first,
                // and no operation starts. Write mode skips this check.
                if (LoggingPreferencesManager.Instance.VersionChanged)
                {
                    Activity.StartActivityOnce(typeof(CommunicationTestActivity));
                    return;
                }
            }

            // For example, a battery at 15 percent is below 20, so an alert is shown and nothing
            // starts.
            if (IsBatteryCritical(CriticalVoltage))
            {
                ShowAlertDialog(Activity.GetString(Resource.String.genericTitle), string.Format(Activity.GetString(Resource.String.genericBatteryCritical), CriticalVoltage));
                return;
            }

            // Forget drops the task, so both operations must handle their own failures, and they
            // do so with catch-all blocks.
            if (WriteMode)
                TaskExtensions.Forget(RecordSessionAsync());
            else
                TaskExtensions.Forget(RunTestAsync());
        }

        private bool IsBatteryCritical(int criticalLevel)
        {
            var batteryManager = (BatteryManager)Activity.GetSystemService(Context.BatteryService);
            // BatteryProperty.Capacity reports the remaining charge as a percentage from 0 to 100.
            var level = batteryManager.GetIntProperty((int)BatteryProperty.Capacity);
            return level < criticalLevel;
        }

        private void ShowAlertDialog(string title, string message)
        {
            var dialog = new AlertDialog.Builder(Activity).SetTitle(title).SetMessage(message).Create();
            dialog.Show();
        }

        private async Task RunTestAsync()
        {
            BeginOperation();
            // The report name is set before the run starts, so the runner has it from the
            // beginning.
            Runner.ReportName = TuningFiles.BuildTimestampedPath(ProcessingStep.Step5);
            // The handlers are attached only for the length of this run and removed afterwards, so
            // a later run does not get duplicate callbacks.
            Runner.MessageReceived += RunnerMessageReceived;
            Runner.StatusChanged += RunnerStatusChanged;

            try
            {
                // Single throws if zero or several modules match EcuType. That happens inside the
                // try, so it ends up in the general catch as a failed operation.
                var ecu = LoggingPreferencesManager.Instance.Catalog.Modules.Single(ea => ea.EcuType == EcuType);
                // Progress<T> captures the SynchronizationContext at construction. This happens
                // before the first await of the click path, so ProgressUpdated can update the
                // views directly.
                await Runner.RunAsync(ecu, FilePath, new Progress<NamedValue>(ProgressUpdated));

                MessageView.Text = Activity.Resources.GetText(Resource.String.completed);
            }
            catch (TransferException)
            {
                MessageView.Text = Activity.Resources.GetText(Resource.String.errorIncompatibleECU);
                MessageView.SetTextColor(Android.Graphics.Color.Red);
                ActionButton.Visibility = ViewStates.Visible;
            }
            catch (OperationCanceledException)
            {
                MessageView.Text = Activity.Resources.GetText(Resource.String.operationCanceled);
                MessageView.SetTextColor(Android.Graphics.Color.Red);
                ActionButton.Visibility = ViewStates.Visible;
            }
            catch (Exception e)
            {
                MessageView.Text = Activity.Resources.GetText(Resource.String.operationFailed);
                MessageView.SetTextColor(Android.Graphics.Color.Red);
                ActionButton.Visibility = ViewStates.Visible;
                ShowAlertDialog(Activity.GetString(Resource.String.genericTitle), e.Message);
            }

            // This runs after every catch, because none of them rethrows, so the handlers are
            // removed and EndOperation runs on success and on failure.
            Runner.MessageReceived -= RunnerMessageReceived;
            Runner.StatusChanged -= RunnerStatusChanged;
            EndOperation();
        }

        private async Task RecordSessionAsync()
        {
            BeginOperation();
            // A new timestamped path is built for each session, so repeated sessions do not
            // overwrite one another.
            var filePath = TuningFiles.BuildTimestampedPath(ProcessingStep.Step4);

            try
            {
                var ecu = LoggingPreferencesManager.Instance.Catalog.Modules.Single(ea => ea.EcuType == EcuType);
                await Runner.RunSessionAsync(ecu, filePath, new Progress<NamedValue>(ProgressUpdated));

                MessageView.Text = ResourceText.GetString(862399);
            }
            catch (Exception e)
            {
                // A failed session removes the file it was writing, so no partial output is left
                // behind.
                File.Delete(filePath);
                MessageView.Text = ResourceText.GetString(862352);
                MessageView.SetTextColor(Android.Graphics.Color.Red);
                ActionButton.Visibility = ViewStates.Visible;
                ShowAlertDialog(ResourceText.GetString(862362), e.Message);
            }

            EndOperation();
        }

        private void BeginOperation()
        {
            // IsBusy tells a rebuilt view that an operation is running and the screen must
            // stay on.
            IsBusy = true;
            StatusView.Visibility = ViewStates.Invisible;
            MessageView.Text = "";
            // Clears any red error color from a previous run back to the theme's primary text
            // color.
            MessageView.SetTextColor(Activity.ResolveThemeColor(Android.Resource.Attribute.TextColorPrimary, Activity.Theme));
            ActionButton.Visibility = ViewStates.Invisible;
            TitleView.Visibility = ViewStates.Visible;
            ProgressView.Visibility = ViewStates.Visible;
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        private void EndOperation()
        {
            // The button is left hidden here. Only the error paths show it again, so after success
            // the screen stays without an action.
            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            ProgressView.Visibility = ViewStates.Invisible;
            TitleView.Visibility = ViewStates.Invisible;
            IsBusy = false;
        }

        private void ProgressUpdated(NamedValue report)
        {
            // A value of -1 means no percentage is known, so the bar spins and its text is
            // blanked. Any other value, such as 42, sets the bar to 42 and shows "42%".
            if (report.Value == -1)
            {
                ProgressView.IsIndeterminate = true;
                ProgressView.ValueText = string.Empty;
            }
            else
            {
                ProgressView.Value = report.Value;
                ProgressView.ValueText = $"{report.Value}%";
                ProgressView.IsIndeterminate = false;
            }

            // Each report also replaces the main message with its step name.
            MessageView.Text = report.Name;
        }

        /// <summary>
        /// Settings raised by the runner during a read test are passed on to telemetry.
        /// </summary>
        private void RunnerMessageReceived(object sender, SessionSettings settings)
        {
            LoggingPreferencesManager.Instance.SendTelemetry(settings);
        }

        private void RunnerStatusChanged(object sender, ConfirmationEventArgs e)
        {
            // The prompt is stored before it is shown, so a rebuild before the answer can show it
            // again.
            PendingConfirmation = e;
            ShowConfirmation(e);
        }

        private void ShowConfirmation(ConfirmationEventArgs confirmation)
        {
            var builder = new AlertDialog.Builder(Activity);

            // The title is optional, and the dialog has no title when it is null.
            if (confirmation.Title != null)
                builder.SetTitle(confirmation.Title);

            builder.SetMessage(confirmation.Message)
                .SetPositiveButton(ResourceText.GetString(863018), ConfirmClicked)
                .SetNegativeButton(ResourceText.GetString(863013), DeclineClicked)
                .SetOnDismissListener(new DismissListener(ConfirmationDismissed))
                .Create()
                .Show();
        }

        private void ConfirmationDismissed()
        {
            // Dismissal also follows a button click. Because CompleteConfirmation has already
            // cleared the field by then, a prompt is never completed twice, and dismissing by
            // other means counts as a decline.
            if (PendingConfirmation != null)
                CompleteConfirmation(false);
        }

        private void CompleteConfirmation(bool confirmed)
        {
            // Completing reports the answer to the runner. Clearing the field afterwards stops
            // both OnCreateWithState and ConfirmationDismissed from acting on it again.
            PendingConfirmation.Complete(confirmed);
            PendingConfirmation = null;
        }

        private void ConfirmClicked(object sender, DialogClickEventArgs e)
        {
            CompleteConfirmation(true);
        }

        private void DeclineClicked(object sender, DialogClickEventArgs e)
        {
            CompleteConfirmation(false);
        }

        /// <summary>
        /// Adapts a managed Action to the Java dismiss-listener interface. Inheriting
        /// Java.Lang.Object is required for objects that implement Android Java interfaces in .NET
        /// for Android.
        /// </summary>
        private class DismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly Action onDismiss;

            public DismissListener(Action onDismiss)
            {
                this.onDismiss = onDismiss;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                onDismiss();
            }
        }
    }
}
