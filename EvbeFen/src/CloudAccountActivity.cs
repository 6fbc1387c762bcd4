/*
 * Presents the cloud account screen, which shows either the signed-in email with account actions
 * or the create-account and login actions, depending on whether a stored access token exists. The
 * outer activity only names the inner AccountView as its presenter. AccountView wires each button
 * to a child activity launched with a request code, and OnActivityResult refreshes the view when
 * one of them returns OK. Logging out calls the cloud API and then clears and saves the stored
 * account even if that call fails. Every visibility change goes through UpdateUi, which reads the
 * shared preferences singleton.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

[Activity(Label = "Evbefen Account")]
class CloudAccountActivity : PresenterActivity
{
    /// <summary>
    /// Request codes must stay distinct; OnActivityResult routes on them.
    /// </summary>
    private const int RequestCodeCreateAccount = 0;
    private const int RequestCodeLogin = 1;
    private const int RequestCodeChangePassword = 2;
    private const int RequestCodeResetPassword = 3;
    private const int RequestCodeDeleteAccount = 4;
    protected override Type PresenterType => typeof (AccountView);

    /// <summary>
    /// This inner class provides basic sign-in/out functionality for the EvbeFen Cloud system. 
    /// </summary>
    class AccountView : ActivityHostBase<CloudAccountActivity>
    {
        TextView accountTextView;
        Button createAccountButton;
        Button loginButton;
        Button changePasswordButton;
        Button logoutButton;
        Button deleteAccountButton;

        /// <summary>
        /// Logged-in state rests only on the stored access token being non-null. The email is read
        /// for display but never checked.
        /// </summary>
        bool IsLoggedIn => LoggingPreferencesManager.Instance.Settings.Account.AccessToken != null;

        protected override void OnCreateWithState(Bundle? savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.Account);

            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

            accountTextView = Activity.FindViewById<TextView>(Resource.Id.emailAddress)!;
            createAccountButton = Activity.FindViewById<Button>(Resource.Id.createAccountButton)!;
            loginButton = Activity.FindViewById<Button>(Resource.Id.loginbutton)!;
            changePasswordButton = Activity.FindViewById<Button>(Resource.Id.changePasswordButton)!;
            logoutButton = Activity.FindViewById<Button>(Resource.Id.logoutButton)!;
            deleteAccountButton = Activity.FindViewById<Button>(Resource.Id.deleteAccountButton)!;

            // Runs only after all six views are found, because UpdateUi dereferences every one of
            // those fields. The click handlers are attached after it.
            UpdateUi();

            createAccountButton.Click += (_, _) => Activity.StartActivityOnce(typeof(CreateAccountActivity), RequestCodeCreateAccount);
            loginButton.Click += (_, _) => Activity.StartActivityOnce(typeof(LoginActivity), RequestCodeLogin);
            changePasswordButton.Click += (_, _) => Activity.StartActivityOnce(typeof(CloudChangePasswordActivity), RequestCodeChangePassword);
            // Logout is async, and the handler starts it without awaiting, so the click returns at
            // once while the progress indicator covers the wait.
            logoutButton.Click += (_, _) => Logout().Forget();
            deleteAccountButton.Click += DeleteAccountButton_OnClick;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Any request code not listed here, including the change-password one, returns without
            // refreshing the view.
            switch (requestCode)
            {
                default:
                    return;

                case RequestCodeCreateAccount:
                case RequestCodeResetPassword:
                case RequestCodeDeleteAccount:
                    if (resultCode == Result.Ok)
                    {
                        UpdateUi();
                    }

                    break;

                case RequestCodeLogin:
                    if (resultCode == Result.Ok) //when we get back from the Login activity with success
                    {
                        UpdateUi();
                    }
                    else if (resultCode == (Result) RequestCodeResetPassword)
                    {
                        Activity.StartActivityOnce(typeof(ResetPasswordActivity), RequestCodeResetPassword);
                    }

                    break;
            }
        }

        private void DeleteAccountButton_OnClick(object? sender, System.EventArgs args)
        {
            Activity.StartActivityOnce(typeof (DeleteAccountActivity), RequestCodeDeleteAccount);
        }

        async Task Logout()
        {
            Activity.ShowProgress(null, -1);
            IsBusy = true;

            try
            {
                // The token is read here, before the local account is cleared further down.
                await new CloudApiClient { AuthToken = LoggingPreferencesManager.Instance.Settings.Account.AccessToken }.Logout(default);
            }
            catch (Exception e)
            {
                // The failure is only traced and then swallowed, so the local sign-out below still
                // runs.
                Trace.TraceError($"Logout request response: {e.Message}");
            }

            // The account is cleared and saved whatever the server returned, so the device ends up
            // signed out even when the logout request fails.
            LoggingPreferencesManager.Instance.Settings.Account.Clear();
            LoggingPreferencesManager.Instance.Settings.Save();
            UpdateUi();
            Activity.HideProgress();
            IsBusy = false;
        }

        void UpdateUi()
        {
            // The state is read once so that every view below agrees on it. Signed in shows the
            // email, change-password, logout and delete; signed out shows only create-account and
            // login.
            bool isLoggedIn = IsLoggedIn;
            accountTextView.Text = isLoggedIn ? LoggingPreferencesManager.Instance.Settings.Account.Email : "";
            accountTextView.Visibility = isLoggedIn ? ViewStates.Visible : ViewStates.Gone;
            createAccountButton.Visibility = isLoggedIn ? ViewStates.Gone : ViewStates.Visible;
            loginButton.Visibility = isLoggedIn ? ViewStates.Gone : ViewStates.Visible;
            changePasswordButton.Visibility = isLoggedIn ? ViewStates.Visible : ViewStates.Gone;
            logoutButton.Visibility = isLoggedIn ? ViewStates.Visible : ViewStates.Gone;
            deleteAccountButton.Visibility = isLoggedIn ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
