/*
 * Runs a two-step account screen: the user first enters an email and taps login, which calls
 * ApiClient3.acceptTsAndCs; on success the login form is swapped for a second form asking for a
 * code, a password and its confirmation. Register sends email, code and password through
 * upDateMobileNumber, stores the returned token and the email in the settings, saves them and then
 * raises AccountChanged. Both requests disable their own controls, show a loading hud and block
 * the back action until the call finishes. Button enabling follows the text fields, and form
 * visibility follows the codeSent flag.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

class AccountActivity : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.account_activity_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    View ContentView { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.login_container)]
    LinearLayout LoginContainer { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.edit_card_entry_email)]
    EditText EmailText { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.login_button_2)]
    Button LoginButton { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.register_container)]
    LinearLayout RegisterContainer { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.code_text)]
    EditText CodeText { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.password_text)]
    EditText PasswordText { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.edit_card_entry_password_retype)]
    EditText ConfirmPasswordText { get; set; }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.register_button)]
    Button RegisterButton { get; set; }

    /// <summary>
    /// Set only after a successful Login and never cleared here, so once true the login form stays
    /// hidden for the life of this screen.
    /// </summary>
    bool codeSent;

    bool hideTitle;

    /// <summary>
    /// Backing delegate for AccountChanged; Register invokes it directly after a successful save.
    /// </summary>
    EventHandler accountChanged;

    public bool HideTitle
    {
        get { return this.hideTitle; }
        set { this.hideTitle = value; }
    }

    public event EventHandler AccountChanged
    {
        add
        {
            // Lock-free add: if another thread replaced the field between the read and
            // CompareExchange, the returned value differs from hd and the loop retries with that
            // newer list, so no concurrent subscription is lost.
            EventHandler hd = null;
            var original = this.accountChanged;
            do
            {
                hd = original;
                original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.accountChanged, hd + value, original);
            } while (hd != original);
        }
        remove
        {
            // Same retry loop as add; subtracting a handler that is not subscribed leaves the list
            // unchanged.
            EventHandler hd = null;
            var original = this.accountChanged;
            do
            {
                hd = original;
                original = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.accountChanged, hd - value, original);
            } while (hd != original);
        }
    }

    public override void Init()
    {
        base.Init();
        // HideTitle is read only here, so it must be set before Init runs to take effect.
        this.Title = this.HideTitle ? "" : StringTable.GetString(98179);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(this.ContentView, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
        EmailText.TextChanged += this.OnTextChanged;
        CodeText.TextChanged += this.OnTextChanged;
        PasswordText.TextChanged += this.OnTextChanged;
        ConfirmPasswordText.TextChanged += this.OnTextChanged;
        // Sets the initial state before clicks are wired: both buttons stay disabled while their
        // fields are empty, and with codeSent false only the login form is visible.
        this.UpdateButtons();
        this.UpdateVisibility();
        LoginButton.Click += this.OnLoginClick;
        RegisterButton.Click += this.OnRegisterClick;
    }

    private void OnRegisterClick(object sender, EventArgs e)
    {
        // The task is not awaited; failures of the API call are caught and shown inside Register.
        TaskExtensions.Forget(this.Register());
    }

    private void OnLoginClick(object sender, EventArgs e)
    {
        TaskExtensions.Forget(this.Login());
    }

    private void OnTextChanged(object sender, Android.Text.TextChangedEventArgs e) => this.UpdateButtons();

    private async Task Register()
    {
        string email = this.EmailText.Text;
        string code = this.CodeText.Text;
        string password = this.PasswordText.Text;
        string confirmPassword = this.ConfirmPasswordText.Text;
        // A mismatch returns before anything is disabled, so "abc" against "abd" shows a message
        // and leaves the form editable.
        if (confirmPassword != password)
        {
            this.ShowMessage(StringTable.GetString(97621));
            return;
        }
        this.SetRegisterEnabled(false);
        this.ShowLoading();
        this.IsBackBlocked = true;
        // Lets the hud be hidden and back unblocked on both paths before the event is raised.
        bool succeeded = false;
        try
        {
            var client = new ApiClient3();
            string token = await client.upDateMobileNumber(email, code, password, default(CancellationToken));
            // If saving throws, the generic branch reports it and AccountChanged is not raised,
            // even though email and token were already assigned in memory.
            SettingsManager.Instance.Settings.Account.Email = email;
            SettingsManager.Instance.Settings.Account.AccessToken = token;
            SettingsManager.Instance.Settings.Save();
            succeeded = true;
        }
        catch (Exception e)
        {
            // WebException is tested first as a transport failure; ApiException text is shown as
            // the server sent it; anything else gets a generic message and is also reported
            // through Diagnostics2.
            if (e is WebException)
            {
                this.ShowMessage(StringTable.GetString(97713));
            }
            else if (e is ApiException)
            {
                this.ShowMessage(e.Message);
            }
            else
            {
                this.ShowMessage(StringTable.GetString(97760));
                Diagnostics2.ReportException(e);
            }
            Trace.TraceError(StringTable.GetString(97337) + e.Message);
            // Controls are re-enabled only on failure; after success they stay disabled.
            this.SetRegisterEnabled(true);
        }
        this.HideHud();
        this.IsBackBlocked = false;
        if (succeeded)
        {
            // Raised last, after the hud is gone and back navigation is allowed again.
            this.accountChanged?.Invoke(this, default(EventArgs));
        }
    }

    private async Task Login()
    {
        string email = this.EmailText.Text;
        // Only the email field and login button are locked; the register form is hidden at this
        // point.
        this.SetLoginEnabled(false);
        this.ShowLoading();
        this.IsBackBlocked = true;
        bool succeeded = false;
        try
        {
            var client = new ApiClient3();
            await client.acceptTsAndCs(email, default(CancellationToken));
            succeeded = true;
        }
        catch (Exception e)
        {
            if (e is WebException)
            {
                this.ShowMessage(StringTable.GetString(97827));
            }
            else if (e is ApiException)
            {
                this.ShowMessage(e.Message);
            }
            else
            {
                this.ShowMessage(StringTable.GetString(97944));
                Diagnostics2.ReportException(e);
            }
            Trace.TraceError(StringTable.GetString(97979) + e.Message);
            this.SetLoginEnabled(true);
        }
        this.HideHud();
        this.IsBackBlocked = false;
        if (succeeded)
        {
            // On success the login controls stay disabled but are hidden by the visibility swap.
            this.codeSent = true;
            this.UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        // The two containers are always opposite, so exactly one form shows.
        this.LoginContainer.Visibility = this.codeSent ? ViewStates.Gone : ViewStates.Visible;
        this.RegisterContainer.Visibility = this.codeSent ? ViewStates.Visible : ViewStates.Gone;
    }

    private void SetLoginEnabled(bool enabled)
    {
        this.EmailText.Enabled = enabled;
        this.LoginButton.Enabled = enabled;
    }

    private void SetRegisterEnabled(bool enabled)
    {
        this.CodeText.Enabled = enabled;
        this.PasswordText.Enabled = enabled;
        this.ConfirmPasswordText.Enabled = enabled;
        this.RegisterButton.Enabled = enabled;
    }

    private void UpdateButtons()
    {
        this.LoginButton.Enabled = this.EmailText.Text != "";
        // All three fields must be non-empty; whether the passwords match is checked only when
        // Register runs.
        this.RegisterButton.Enabled = this.CodeText.Text != "" && this.PasswordText.Text != "" && this.ConfirmPasswordText.Text != "";
    }
}
