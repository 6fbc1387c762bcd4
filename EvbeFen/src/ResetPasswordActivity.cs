/*
 * Runs a two-step password reset screen. First the user enters an email and requests a reset. Once
 * that request succeeds, the email section is hidden and a section for a token and a repeated new
 * password takes its place. The activity only names its presenter type; the nested presenter finds
 * the views, keeps the resetRequested flag that picks the visible section, and starts both network
 * calls without awaiting them. The activity result stays Canceled unless the password change
 * succeeds; in that case the email and the returned access token are saved to the settings before
 * the activity finishes.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;

[Android.App.Activity(Label = "Reset password")]
class ResetPasswordActivity : PresenterActivity
{
    /// <summary>
    /// The base class is given the presenter as a type rather than an instance, so ResetPasswordUi
    /// is created there and not in this activity.
    /// </summary>
    protected override Type PresenterType => typeof(ResetPasswordUi);

    /// <summary>
    /// The transition animation is applied after the base finish, and only when the launching
    /// intent carries this boolean extra as true; without the extra the default false skips it.
    /// </summary>
    public override void Finish()
    {
        base.Finish();

        if (Intent.GetBooleanExtra(ResourceText.GetString(872980), false))
        {
            OverridePendingTransition(Resource.Animation.trans_enter, Resource.Animation.trans_exit);
        }
    }

    /// <summary>
    /// The view fields stay null until OnCreateWithState assigns them, so the handlers and helpers
    /// below depend on that method having run first.
    /// </summary>
    private class ResetPasswordUi : ActivityHostBase<ResetPasswordActivity>
    {
        /// <summary>
        /// This starts false and is set to true only after a successful reset request; nothing sets
        /// it back, so once the token section is shown this presenter does not return to the email
        /// section.
        /// </summary>
        bool resetRequested;
        private LinearLayout changePasswordLayout;
        private EditText emailEditText;
        private Button resetButton;

        private LinearLayout tokenLayout;
        private EditText tokenEditText;
        private EditText newPasswordEditText;
        private EditText newPasswordRepeatEditText;
        private Button changeButton;

        private LinearLayout ChangePasswordLayout
        {
            get => changePasswordLayout;
            set => changePasswordLayout = value;
        }

        private EditText EmailEditText
        {
            get => emailEditText;
            set => emailEditText = value;
        }

        private Button ResetButton
        {
            get => resetButton;
            set => resetButton = value;
        }

        private LinearLayout TokenLayout
        {
            get => tokenLayout;
            set => tokenLayout = value;
        }

        private EditText TokenEditText
        {
            get => tokenEditText;
            set => tokenEditText = value;
        }

        private EditText NewPasswordEditText
        {
            get => newPasswordEditText;
            set => newPasswordEditText = value;
        }

        private EditText NewPasswordRepeatEditText
        {
            get => newPasswordRepeatEditText;
            set => newPasswordRepeatEditText = value;
        }

        private Button ChangeButton
        {
            get => changeButton;
            set => changeButton = value;
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.ResetPassword);

            var toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            var noToolbarBar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar_noActionBar);

            // A boolean intent extra chooses which of the layout's two toolbars becomes the action
            // bar. The other toolbar is hidden so only one shows, and the title is cleared when
            // the no-action-bar toolbar is used.
            if (Activity.Intent.GetBooleanExtra(ResourceText.GetString(872961), false))
            {
                Activity.SetActionBar(noToolbarBar);
                toolbar.Visibility = ViewStates.Gone;
                Activity.Title = "";
            }
            else
            {
                Activity.SetActionBar(toolbar);
                noToolbarBar.Visibility = ViewStates.Gone;
            }

            ChangePasswordLayout = Activity.FindViewById<LinearLayout>(Resource.Id.changePasswordLayout);
            EmailEditText = Activity.FindViewById<EditText>(Resource.Id.passwordReset_emailEditText);
            // All four text fields share this handler, so any edit re-evaluates both buttons.
            EmailEditText.TextChanged += OnInputTextChanged;
            ResetButton = Activity.FindViewById<Button>(Resource.Id.passwordReset_resetButton);
            ResetButton.Click += OnResetButtonClick;

            TokenLayout = Activity.FindViewById<LinearLayout>(Resource.Id.tokenLayout);
            TokenEditText = Activity.FindViewById<EditText>(Resource.Id.reset_tokenEditText);
            TokenEditText.TextChanged += OnInputTextChanged;
            NewPasswordEditText = Activity.FindViewById<EditText>(Resource.Id.reset_newPassword);
            NewPasswordEditText.TextChanged += OnInputTextChanged;
            NewPasswordRepeatEditText = Activity.FindViewById<EditText>(Resource.Id.reset_newPasswordRepeat);
            NewPasswordRepeatEditText.TextChanged += OnInputTextChanged;
            ChangeButton = Activity.FindViewById<Button>(Resource.Id.reset_changeButton);
            ChangeButton.Click += OnChangeButtonClick;

            // Canceled is set up front so that leaving by any route other than a successful change
            // reports Canceled to the caller.
            Activity.SetResult(Result.Canceled);

            // With empty fields at start, both buttons begin disabled.
            UpdateButtonStates();
            UpdateLayoutVisibility();
        }

        void OnResetButtonClick(object sender, System.EventArgs e)
        {
            // The task is not awaited here; RequestResetAsync catches exceptions from the call
            // itself inside its own try block.
            TaskExtensions.Forget(RequestResetAsync());
        }
        void OnChangeButtonClick(object sender, System.EventArgs e)
        {
            TaskExtensions.Forget(ChangePasswordAsync());
        }
        void OnInputTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// The email field and button are disabled while the request runs. On failure the catch
        /// re-enables them so the user can retry. On success they stay disabled, and the whole
        /// section is then hidden. Progress and IsBusy are cleared after the try/catch, so both
        /// outcomes reach that step.
        /// </summary>
        async Task RequestResetAsync()
        {
            var email = EmailEditText.Text;

            SetRequestControlsEnabled(false);

            Activity.ShowProgress(null, -1);
            IsBusy = true;

            var succeeded = false;

            try
            {
                await new CloudApiClient().RequestPasswordReset(email, CancellationToken.None);

                succeeded = true;
            }
            catch (Exception ex)
            {
                // The alert depends on the exception type: a WebException gets a fixed resource
                // text, an ApiException shows its own Message, and anything else gets a generic
                // text and is also sent to Diagnostics2.ReportException. All three are traced
                // afterwards.
                if (ex is WebException)
                {
                    Activity.ShowAlert(ResourceText.GetString(873466));
                }
                else if (ex is ApiException)
                {
                    Activity.ShowAlert(ex.Message);
                }
                else
                {
                    Activity.ShowAlert(ResourceText.GetString(873399));

                    Diagnostics2.ReportException(ex, null);
                }

                Trace.TraceError(ResourceText.GetString(873362) + ex.Message);

                SetRequestControlsEnabled(true);
            }

            Activity.HideProgress();
            IsBusy = false;

            if (succeeded)
            {
                resetRequested = true;
                UpdateLayoutVisibility();
            }
        }

        /// <summary>
        /// The repeated password is compared first. On a mismatch it alerts and returns before any
        /// control is disabled or progress is shown, so nothing needs undoing. The email comes from
        /// the first section's field, which still holds the address used for the reset request.
        /// </summary>
        async Task ChangePasswordAsync()
        {
            var email = EmailEditText.Text;
            var token = TokenEditText.Text;
            var newPassword = NewPasswordEditText.Text;

            if (NewPasswordRepeatEditText.Text != newPassword)
            {
                Activity.ShowAlert(ResourceText.GetString(873323));
                return;
            }

            SetChangeControlsEnabled(false);

            Activity.ShowProgress(null, -1);
            IsBusy = true;

            var succeeded = false;

            try
            {
                var accessToken = await new CloudApiClient().UpdatePasswordWithResetCode(email, token, newPassword, CancellationToken.None);

                // The account email and access token are written only after the call returns a
                // token, so a failed call leaves the stored account unchanged.
                LoggingPreferencesManager.Instance.Settings.Account.Email = email;
                LoggingPreferencesManager.Instance.Settings.Account.AccessToken = accessToken;
                LoggingPreferencesManager.Instance.Settings.Save();

                succeeded = true;
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    Activity.ShowAlert(ResourceText.GetString(873277));
                }
                else if (ex is ApiException)
                {
                    Activity.ShowAlert(ex.Message);
                }
                else
                {
                    Activity.ShowAlert(ResourceText.GetString(872694));

                    Diagnostics2.ReportException(ex, null);
                }

                Trace.TraceError(ResourceText.GetString(872661) + ex.Message);

                SetChangeControlsEnabled(true);
            }

            Activity.HideProgress();
            IsBusy = false;

            // Only a successful change reports Ok and closes the screen; on failure the screen
            // stays open with the change controls re-enabled by the catch.
            if (succeeded)
            {
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            }
        }

        /// <summary>
        /// Exactly one section is visible: with resetRequested false, the email section is Visible
        /// and the token section Gone; with it true, the reverse.
        /// </summary>
        void UpdateLayoutVisibility()
        {
            ChangePasswordLayout.Visibility = !resetRequested ? ViewStates.Visible : ViewStates.Gone;
            TokenLayout.Visibility = !resetRequested ? ViewStates.Gone : ViewStates.Visible;
        }

        void SetRequestControlsEnabled(bool enabled)
        {
            EmailEditText.Enabled = enabled;
            ResetButton.Enabled = enabled;
        }

        void SetChangeControlsEnabled(bool enabled)
        {
            TokenEditText.Enabled = enabled;
            NewPasswordEditText.Enabled = enabled;
            NewPasswordRepeatEditText.Enabled = enabled;
            ChangeButton.Enabled = enabled;
        }

        /// <summary>
        /// Only emptiness is checked here. For example, token "a" with passwords "x" and "y"
        /// enables Change, and the mismatch is caught later in ChangePasswordAsync.
        /// </summary>
        void UpdateButtonStates()
        {
            ResetButton.Enabled = EmailEditText.Text != "";
            ChangeButton.Enabled = TokenEditText.Text != "" && NewPasswordEditText.Text != "" && NewPasswordRepeatEditText.Text != "";
        }
    }
}
