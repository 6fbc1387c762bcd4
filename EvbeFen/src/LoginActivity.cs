/*
 * Hosts a login form that exchanges an email and password for an access token from a cloud API.
 * The activity's Finish method picks the closing transition, while the nested LoginView does the
 * UI work. OnCreateWithState chooses a toolbar, may prefill the saved email, wires the handlers
 * and sets a Canceled result. LogInAsync replaces that result with Ok only after the token and
 * email are saved. The Login button is enabled only while both fields hold text.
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

[Activity(Label = "Log in")]
internal class LoginActivity : PresenterActivity
{
    protected override Type PresenterType => typeof(LoginView);

    public override void Finish()
    {
        base.Finish();
        // The custom transition is applied after base.Finish, and only when this boolean intent
        // extra is true; a missing extra means the default transition.
        if (Intent.GetBooleanExtra(ResourceText.GetString(862567), false))
        {
            OverridePendingTransition(2130771968, 2130771971);
        }
    }

    private class LoginView : ActivityHostBase<LoginActivity>
    {
        private TextView title;
        private EditText Username;
        private EditText Password;
        private Button LogIn;
        private Button logOut;

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            Activity.SetContentView(Resource.Layout.login);

            Toolbar toolbar = Activity.FindViewById<Toolbar>(Resource.Id.ActionBarToolbar);
            Toolbar otherToolbar = Activity.FindViewById<Toolbar>(Resource.Id.LoginToolbarNoActionBar);
            // The layout holds two toolbars, and exactly one becomes the action bar while the
            // other is hidden; with the alternate toolbar the title is cleared.
            if (Activity.Intent.GetBooleanExtra(ResourceText.GetString(862544), false))
            {
                Activity.SetActionBar(otherToolbar);
                toolbar.Visibility = ViewStates.Gone;
                Activity.Title = "";
            }
            else
            {
                Activity.SetActionBar(toolbar);
                otherToolbar.Visibility = ViewStates.Gone;
            }

            title = Activity.FindViewById<TextView>(Resource.Id.LoginTitle);
            Username = Activity.FindViewById<EditText>(Resource.Id.LoginEmail);
            Password = Activity.FindViewById<EditText>(Resource.Id.LoginPassword);
            LogIn = Activity.FindViewById<Button>(Resource.Id.LoginButton);
            logOut = Activity.FindViewById<Button>(Resource.Id.LoginForgotPassword);

            // When this extra is set, the title is shown and the saved account email is prefilled,
            // with a null email turned into an empty string.
            if (Activity.Intent.GetBooleanExtra(ResourceText.GetString(862541), false))
            {
                title.Visibility = ViewStates.Visible;
                string email = LoggingPreferencesManager.Instance.Settings.Account.Email;
                if (email == null)
                {
                    email = "";
                }
                Username.Text = email;
            }
            else
            {
                title.Visibility = ViewStates.Gone;
            }

            Username.TextChanged += Credentials_TextChanged;
            Password.TextChanged += Credentials_TextChanged;
            // Runs once after the handlers are attached so the button matches any prefilled text:
            // a prefilled email with an empty password leaves it disabled.
            UpdateLogInEnabled();
            LogIn.Click += LogIn_Click;
            logOut.Click += LogOut_Click;
            // Canceled stays the result unless a successful login sets Ok or LogOut_Click sets its
            // own code.
            Activity.SetResult(Result.Canceled);
        }

        private void LogIn_Click(object sender, EventArgs e)
        {
            // The task is not awaited here; failures from the login call are caught inside
            // LogInAsync.
            TaskExtensions.Forget(LogInAsync());
        }

        private void LogOut_Click(object sender, EventArgs e)
        {
            // FirstUser + 2 gives the caller a result code distinct from both Ok and Canceled.
            Activity.SetResult(Result.FirstUser + 2);
            Activity.Finish();
        }

        private void Credentials_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLogInEnabled();
        }

        private async Task LogInAsync()
        {
            string email = Username.Text;
            string password = Password.Text;
            // Inputs are locked before the request so the same credentials cannot be submitted
            // twice while it runs.
            SetInputsEnabled(false);
            Activity.ShowProgress(null, -1);
            IsBusy = true;
            bool success = false;
            try
            {
                // A default token means this request cannot be cancelled from here.
                string token = await new CloudApiClient().Login(email, password, default(CancellationToken));
                LoggingPreferencesManager.Instance.Settings.Account.Email = email;
                LoggingPreferencesManager.Instance.Settings.Account.AccessToken = token;
                // Email and token are written only after the token arrives, so a failed login
                // leaves the stored account unchanged.
                LoggingPreferencesManager.Instance.Settings.Save();
                success = true;
            }
            catch (Exception ex)
            {
                // Network failures and API errors get user-facing alerts; any other exception also
                // gets a generic alert and is reported.
                if (ex is WebException)
                {
                    Activity.ShowAlert(ResourceText.GetString(862523));
                }
                else if (ex is ApiException)
                {
                    Activity.ShowAlert(ex.Message);
                }
                else
                {
                    Activity.ShowAlert(ResourceText.GetString(863988));
                    Diagnostics2.ReportException(ex, null);
                }
                Trace.TraceError(ResourceText.GetString(863955) + ex.Message);
                // Inputs are re-enabled only on failure, because on success the activity finishes.
                SetInputsEnabled(true);
            }
            // Reached on both paths, since the catch does not rethrow, so the progress display and
            // busy flag are always cleared.
            Activity.HideProgress();
            IsBusy = false;
            if (success)
            {
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            }
        }

        private void SetInputsEnabled(bool enabled)
        {
            Username.Enabled = enabled;
            Password.Enabled = enabled;
            LogIn.Enabled = enabled;
        }

        private void UpdateLogInEnabled()
        {
            // Only an exact empty string counts as empty, so a field holding just spaces still
            // enables the button.
            LogIn.Enabled = Username.Text != "" && Password.Text != "";
        }
    }
}
