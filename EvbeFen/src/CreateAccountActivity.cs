/*
 * Runs a sign-up screen whose form logic lives in a nested presenter class that the activity
 * exposes through PresenterType. On creation the presenter picks one of two toolbars from an
 * intent flag, finds four text fields, four check boxes and a button, and wires every change event
 * to recompute whether the button is enabled. A button press starts an unawaited submission that
 * checks the email, the password length and the confirmation, then calls the cloud client and
 * stores the email and returned token in the logging preferences. The activity result starts as
 * Canceled and becomes Ok only after that save succeeds, just before the activity finishes.
 */
using Android.App;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Widget;
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Create Account")]
class CreateAccountActivity : PresenterActivity
{
    /// <summary>
    /// Returns the nested form class as the presenter type for the base activity.
    /// </summary>
    protected override Type PresenterType { get { return typeof(CreateAccountForm); } }

    public override void Finish()
    {
        base.Finish();

        // The slide animation runs only when this boolean extra is false or absent, and it is set
        // after base.Finish so it replaces the transition for that finish.
        if (!Intent.GetBooleanExtra(ResourceText.GetString(863921), false))
            OverridePendingTransition(Resource.Animation.abc_slide_out_top, Resource.Animation.abc_slide_in_top);
    }

    class CreateAccountForm : ActivityHostBase<CreateAccountActivity>
    {
        EditText usernameEntry;
        EditText emailEntry;
        EditText passwordEntry;
        EditText confirmPasswordEntry;

        CheckBox termsCheckBox;
        CheckBox savePasswordCheckBox;
        CheckBox notificationsCheckBox;
        CheckBox dataCollectionCheckBox;

        Button createAccountButton;

        /// <summary>
        /// The layout must be set before any FindViewById call, because the views are looked up in
        /// it.
        /// </summary>
        protected override void OnCreateWithState(Bundle state)
        {
            base.OnCreateWithState(state);

            Activity.SetContentView(Resource.Layout.activity_create_account);
            Toolbar temp_toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            Toolbar temp_Headed_toolbar = Activity.FindViewById<Toolbar>(Resource.Id.table_toolbar);

            // Only one toolbar becomes the action bar. The other is set to Gone so it takes no
            // layout space, and the headed variant also clears the title.
            if (Activity.Intent.GetBooleanExtra(ResourceText.GetString(863914), false))
            {
                Activity.SetActionBar(temp_Headed_toolbar);
                temp_toolbar.Visibility = Android.Views.ViewStates.Gone;
                Activity.Title = string.Empty;
            }
            else
            {
                Activity.SetActionBar(temp_toolbar);
                temp_Headed_toolbar.Visibility = Android.Views.ViewStates.Gone;
            }

            usernameEntry = Activity.FindViewById<EditText>(Resource.Id.entry_username);
            emailEntry = Activity.FindViewById<EditText>(Resource.Id.entry_email);
            passwordEntry = Activity.FindViewById<EditText>(Resource.Id.entry_password);
            confirmPasswordEntry = Activity.FindViewById<EditText>(Resource.Id.entry_validate_password);

            termsCheckBox = Activity.FindViewById<CheckBox>(Resource.Id.checkbox_read_terms);
            savePasswordCheckBox = Activity.FindViewById<CheckBox>(Resource.Id.checkbox_save_password);
            notificationsCheckBox = Activity.FindViewById<CheckBox>(Resource.Id.checkbox_allow_notification);
            dataCollectionCheckBox = Activity.FindViewById<CheckBox>(Resource.Id.checkbox_allow_data_collection);

            createAccountButton = Activity.FindViewById<Button>(Resource.Id.button_create_account);

            SetupCheckBoxTexts();

            // Event Handlers
            usernameEntry.TextChanged += OnEntryTextChanged;
            emailEntry.TextChanged += OnEntryTextChanged;
            passwordEntry.TextChanged += OnEntryTextChanged;
            confirmPasswordEntry.TextChanged += OnEntryTextChanged;

            termsCheckBox.CheckedChange += OnCheckBoxCheckedChange;
            savePasswordCheckBox.CheckedChange += OnCheckBoxCheckedChange;
            notificationsCheckBox.CheckedChange += OnCheckBoxCheckedChange;
            dataCollectionCheckBox.CheckedChange += OnCheckBoxCheckedChange;

            // Sets the button's first state. On a fresh screen every entry is empty, so the button
            // starts disabled.
            UpdateCreateButton();

            createAccountButton.Click += OnCreateAccountClicked;

            // Reports Canceled by default, so leaving by back or up gives Canceled unless
            // SubmitAsync later sets Ok.
            Activity.SetResult(Result.Canceled);
        }

        void OnCreateAccountClicked(object sender, EventArgs e)
        {
            // The task goes to TaskExtensions.Forget instead of being awaited, so this handler
            // returns at once while SubmitAsync keeps running.
            TaskExtensions.Forget(SubmitAsync());
        }

        void OnEntryTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            UpdateCreateButton();
        }

        void OnCheckBoxCheckedChange(object sender, Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            UpdateCreateButton();
        }

        void SetupCheckBoxTexts()
        {
            SetHtmlText(termsCheckBox, ResourceText.GetString(863911));
            SetHtmlText(savePasswordCheckBox, ResourceText.GetString(863799));
            SetHtmlText(notificationsCheckBox, ResourceText.GetString(863404));
            SetHtmlText(dataCollectionCheckBox, ResourceText.GetString(864125));
        }

        /// <summary>
        /// Devices before API level N use the single-argument FromHtml. Newer ones pass ModeLegacy
        /// explicitly. LinkMovementMethod makes links in the text respond to taps.
        /// </summary>
        void SetHtmlText(CheckBox checkBox, string html)
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.N)
            {
                checkBox.TextFormatted = Html.FromHtml(html);
            }
            else
            {
                checkBox.TextFormatted = Html.FromHtml(html, FromHtmlOptions.ModeLegacy);
            }
            checkBox.MovementMethod = LinkMovementMethod.Instance;
        }

        async Task SubmitAsync()
        {
            string temp_Username = usernameEntry.Text;
            string temp_Email = emailEntry.Text;
            string temp_password = passwordEntry.Text;
            string temp_Validate_Password = confirmPasswordEntry.Text;

            try
            {
                // The MailAddress constructor throws when it cannot parse the text, for example
                // "user@". Any exception here counts as an invalid address, and the method stops
                // after the alert.
                new MailAddress(temp_Email);
            }
            catch
            {
                Activity.ShowAlert(ResourceText.GetString(863743));
                return;
            }

            // For example, a seven-character password such as "abc1234" is rejected, while eight
            // characters pass.
            if (temp_password.Length < 8)
            {
                Activity.ShowAlert(ResourceText.GetString(863717));
                return;
            }

            if (temp_Validate_Password != temp_password)
            {
                Activity.ShowAlert(ResourceText.GetString(863677));
                return;
            }

            // Inputs are disabled and IsBusy is set before the network call, so the form cannot be
            // submitted again while the call is pending.
            SetInputsEnabled(false);

            Activity.ShowProgress(null, -1);
            IsBusy = true;

            bool accountCreated = false;

            try
            {
                // The returned string is stored below as the account's access token. Preferences
                // are written and saved only if this call completes without throwing.
                string temp_result = await new CloudApiClient().CreateAccount(temp_Username, temp_Email, temp_password, default);

                // Process Email
                LoggingPreferencesManager.Instance.Settings.Account.Email = temp_Email;

                LoggingPreferencesManager.Instance.Settings.Account.AccessToken = temp_result;

                LoggingPreferencesManager.Instance.Settings.Save();

                accountCreated = true;
            }
            catch (Exception e)
            {
                // A WebException shows a fixed message and an ApiException shows its own message.
                // Any other exception also shows a fixed message and is passed to Diagnostics2. In
                // every case the error is traced and the inputs are re-enabled so the user can try
                // again.
                if (e is System.Net.WebException)
                    Activity.ShowAlert(ResourceText.GetString(863631));
                else if (e is ApiException)
                    Activity.ShowAlert(e.Message);
                else
                {
                    Activity.ShowAlert(ResourceText.GetString(863544));

                    // LogError if issue is not a web or account already created 
                    Diagnostics2.ReportException(e, null);
                }

                System.Diagnostics.Trace.TraceError(ResourceText.GetString(863527) + e.Message);

                SetInputsEnabled(true);
            }

            // The catch block does not return, so this step runs after both success and failure
            // and clears the progress display and IsBusy.
            Activity.HideProgress();

            IsBusy = false;

            // SetResult comes before Finish so the caller receives Ok and not the earlier
            // Canceled.
            if (accountCreated)
            {
                Activity.SetResult(Result.Ok);

                Activity.Finish();
            }
        }

        /// <summary>
        /// Toggles every entry, check box and the button together, covering all the inputs the form
        /// holds.
        /// </summary>
        void SetInputsEnabled(bool enabled)
        {
            usernameEntry.Enabled = enabled;
            emailEntry.Enabled = enabled;
            passwordEntry.Enabled = enabled;
            confirmPasswordEntry.Enabled = enabled;

            termsCheckBox.Enabled = enabled;
            savePasswordCheckBox.Enabled = enabled;
            notificationsCheckBox.Enabled = enabled;
            dataCollectionCheckBox.Enabled = enabled;

            createAccountButton.Enabled = enabled;
        }
        
        /// <summary>
        /// The button is enabled only when all four entries are non-empty and all four boxes are
        /// checked. For example, filled fields with the data-collection box unchecked keep it
        /// disabled.
        /// </summary>
        void UpdateCreateButton()
        {
            createAccountButton.Enabled = (usernameEntry.Text != "") && (emailEntry.Text != "")
                                             && (passwordEntry.Text != "") && (confirmPasswordEntry.Text != "") &&
                                             termsCheckBox.Checked && savePasswordCheckBox.Checked
                                             && notificationsCheckBox.Checked && dataCollectionCheckBox.Checked; // Required Fields
        }
    }
}
