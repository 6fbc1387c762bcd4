using System;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

class LoginScreen : HudViewControllerBase
{
    public event EventHandler Authenticated;
    public event EventHandler Cancelled;
    public bool HideTitle { get; set; }
    public bool HideHint { get; set; }

    protected override int LayoutId
    {
        get {
            return Resource.Layout.login_screen;
        }
    }

    protected override int ToolbarId
    {
        get {
            return Resource.Id.screen_toolbar;
        }
    }

    [Bind (Resource.Id.content_view)]
    View MainLayout { get; set; }

    [Bind (Resource.Id.login_hint_label)]
    TextView TextViewHint { get; set; }

    [Bind (Resource.Id.edit_card_entry_email)]
    EditText EmailTextBox { get; set; }

    [Bind (Resource.Id.edit_card_entry_password)]
    EditText PasswordTextBox { get; set; }

    [Bind (Resource.Id.login_button)]
    Button LoginButton { get; set; }

    [Bind (Resource.Id.login_cancel_button)]
    Button ButtonCancel { get; set; }

    public override void Init ()
    {
        base.Init ();

        Title = HideTitle ? "" : StringTable.GetString (95651);
    }

    public override void ViewDidLoad ()
    {
        base.ViewDidLoad ();

        InsetsExtensions.SetInsetsPadding (MainLayout, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

        if (!HideHint) {
            TextViewHint.Visibility = ViewStates.Visible;
            EmailTextBox.Text = SettingsManager.Instance.Settings.Account.Email ?? "";
        } else {
            TextViewHint.Visibility = ViewStates.Gone;
        }

        EmailTextBox.TextChanged += OnFieldTextChange;

        ButtonCancel.Click += (sender, e) => Cancelled?.Invoke (this, null);

        PasswordTextBox.TextChanged += OnFieldTextChange;

        // Run once now so the button state matches any e-mail filled in above.
        ValidateForm ();

        LoginButton.Click += (sender, e) => TaskExtensions.Forget (Login ());
    }

    /// <summary>
    /// Read both fields before disabling them, so the request uses exactly what was shown when the
    /// button was pressed.
    /// </summary>
    async Task Login ()
    {
        var email = EmailTextBox.Text;
        var password = PasswordTextBox.Text;

        EnableLoginButton (false);
        ShowLoading ();
        // Back navigation stays blocked until the request finishes, so the screen cannot close
        // while the token is still being fetched.
        IsBackBlocked = true;
        bool succeeded = false;

        try {
            var client = new ApiClient3 ();

            var token = await client.refreshTokenusingPinApi (email, password, default (CancellationToken));

            // If Save throws, this counts as a failed sign-in, although the e-mail and token may
            // already be set in memory.
            SettingsManager.Instance.Settings.Account.Email = email;
            SettingsManager.Instance.Settings.Account.AccessToken = token;
            SettingsManager.Instance.Settings.Save ();
            succeeded = true;
        } catch (Exception ex) {
            // Network and service errors get a message for the user. Only unexpected exceptions
            // are also passed to Diagnostics2.
            if (ex is WebException) {
                ShowMessage (StringTable.GetString (95232));
            } else if (ex is ApiException) {
                ShowMessage (ex.Message);
            } else {
                ShowMessage (StringTable.GetString (95349));
                Diagnostics2.ReportException (ex);
            }
            Trace.TraceError (StringTable.GetString (95384) + ex.Message);

            // The fields are re-enabled only after a failure. After a success they stay disabled
            // while Authenticated runs.
            EnableLoginButton (true);
        }

        HideHud ();
        IsBackBlocked = false;

        // Authenticated fires only after the HUD is hidden and back is unblocked, so handlers may
        // close or replace this screen.
        if (succeeded) {
            Authenticated?.Invoke (this, null);
        }
    }

    void EnableLoginButton (bool enabled)
    {
        EmailTextBox.Enabled = enabled;
        PasswordTextBox.Enabled = enabled;
        LoginButton.Enabled = enabled;
    }

    void OnFieldTextChange (object sender, TextChangedEventArgs e)
    {
        ValidateForm ();
    }

    void ValidateForm ()
    {
        bool valid = EmailTextBox.Text != "" &&
                            PasswordTextBox.Text != "";
        LoginButton.Enabled = valid;
    }
}
