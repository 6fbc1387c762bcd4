/*
 * Lets the user delete their cloud account after entering a password. The activity names its
 * nested form as the presenter type, and the form builds the screen and runs the deletion. The
 * confirm button stays disabled while the password field is empty. Deletion runs asynchronously
 * with a progress indicator. On success it clears and saves the stored account and finishes with
 * Ok; on failure it shows an alert and re-enables the controls so the user can retry.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;

[Android.App.Activity(Label = "Delete Account")]
class DeleteAccountActivity : PresenterActivity
{
    /// <summary>
    /// Names the nested form below as this activity's presenter type.
    /// </summary>
    protected override Type PresenterType => typeof(DeleteAccountForm);

    private class DeleteAccountForm : ActivityHostBase<DeleteAccountActivity>
    {
        EditText editPassword;

        Button buttonConfirm;

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            this.Activity.SetContentView(Resource.Layout.DeleteAccountLayout);
            this.Activity.SetActionBar(this.Activity.FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));

            this.editPassword = this.Activity.FindViewById<EditText>(Resource.Id.Password);
            this.buttonConfirm = this.Activity.FindViewById<Button>(Resource.Id.ButtonConfirm);

            this.editPassword.TextChanged += this.PasswordText_TextChanged;
            // Called once after the handler is attached, so the button also starts disabled when
            // the field is initially empty.
            this.SetEnabledState();
            this.buttonConfirm.Click += this.ButtonConfirm_Click;

            // Canceled is set up front, so leaving the screen any way other than a successful
            // deletion reports Canceled to the caller.
            this.Activity.SetResult(Result.Canceled);
        }

        private void ButtonConfirm_Click(object sender, EventArgs e)
        {
            // Forget lets the synchronous click handler start the deletion without awaiting the
            // returned task.
            TaskExtensions.Forget(this.ConfirmDeletion());
        }

        private void PasswordText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetEnabledState();
        }

        private void OnChangeTypeChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            this.SetEnabledState();
        }

        async Task ConfirmDeletion()
        {
            // The email comes from the stored account rather than the screen, and only the
            // password is typed by the user.
            var email = LoggingPreferencesManager.Instance.Settings.Account.Email;
            var password = this.editPassword.Text;
            this.SetControlsEnabled(false);
            this.Activity.ShowProgress(null, -1);
            this.IsBusy = true;
            bool suceeded = false;
            try
            {
                // Do the deletion
                await new CloudApiClient { AuthToken = LoggingPreferencesManager.Instance.Settings.Account.AccessToken }.DeleteAccount(email, password, CancellationToken.None);

                // Clear current account
                LoggingPreferencesManager.Instance.Settings.Account.Clear();
                // Clearing and saving happen only after DeleteAccount completes, so if the call
                // throws, the local account is left intact.
                LoggingPreferencesManager.Instance.Settings.Save();

                // Account deleted so suceeded
                suceeded = true;
            }
            catch (Exception exc)
            {
                // A WebException gets a connection message and an ApiException shows its own
                // message; any other exception gets a generic message and is also reported.
                if (exc is System.Net.WebException)
                {
                    this.Activity.ShowAlert("Unable to connect to cloud");
                }
                else if (exc is ApiException)
                {
                    this.Activity.ShowAlert(exc.Message);
                }
                else
                {
                    this.Activity.ShowAlert("Unable to delete account");
                    Diagnostics2.ReportException(exc, null);
                }

                System.Diagnostics.Trace.TraceError("Failed to Delete Account (" + exc.Message);
                // Controls are re-enabled only on failure so the user can retry; on success they
                // stay disabled while the activity finishes.
                this.SetControlsEnabled(true);
            }

            // The catch does not rethrow, so progress is hidden and the busy flag is cleared on
            // both paths.
            this.Activity.HideProgress();
            this.IsBusy = false;

            if (suceeded)
            {
                this.Activity.SetResult(Result.Ok);
                this.Activity.Finish();
            }
        }

        private void SetControlsEnabled(bool enable)
        {
            this.editPassword.Enabled = enable;
            this.buttonConfirm.Enabled = enable;
        }

        void SetEnabledState()
        {
            // The button is enabled only when the password field contains text.
            this.buttonConfirm.Enabled = this.editPassword.Text != string.Empty;
        }
    }
}
