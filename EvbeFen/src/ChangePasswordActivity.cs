/*
 * Changes the account password through a form with three text fields. The button is enabled only
 * while all three fields are non-empty. On click, the new password is checked locally and then
 * sent to the API together with the stored email and the text of activationEdit. On success, the
 * returned access token is written to the settings, the settings are saved, and PasswordChanged is
 * raised. On failure, a message is shown and the form is re-enabled.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class ChangePasswordActivity : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.change_password_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(97140);
    }

    [Bind(Resource.Id.content_view)]
    private View activationLayout { get; set; }
    [Bind(Resource.Id.current_password_text)]
    private EditText activationEdit { get; set; }
    [Bind(Resource.Id.password_text)]
    private EditText passwordEdit { get; set; }
    [Bind(Resource.Id.edit_card_entry_password_retype)]
    private EditText password2Edit { get; set; }
    [Bind(Resource.Id.register_button)]
    private Button createButton { get; set; }

    public event EventHandler PasswordChanged;

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(activationLayout, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        activationEdit.TextChanged += OnEditTextChanged;
        passwordEdit.TextChanged += OnEditTextChanged;
        password2Edit.TextChanged += OnEditTextChanged;
        createButton.Click += OnCreateButtonClick;
        // Runs once after the handlers are attached, so the button starts disabled while any field
        // is empty.
        CheckSaveButton();
    }

    private void OnCreateButtonClick(object sender, EventArgs args)
    {
        // The task is not awaited; exceptions from the API call are caught inside CreateAccount.
        TaskExtensions.Forget(CreateAccount());
    }

    private void OnEditTextChanged(object sender, Android.Text.TextChangedEventArgs e)
    {
        CheckSaveButton();
    }

    private async Task CreateAccount()
    {
        var email = SettingsManager.Instance.Settings.Account.Email;
        var password = passwordEdit.Text;
        // A 7-character password stops here with a message and never reaches the network.
        if (password.Length < 8)
        {
            ShowMessage(StringTable.GetString(97174));
            return;
        }
        if (passwordEdit.Text != password2Edit.Text)
        {
            ShowMessage(StringTable.GetString(97186));
            return;
        }
        // Locks the form and blocks back navigation for the request; only the catch path unlocks
        // it, so after success it stays locked.
        SetCreateAccountEnabled(false);
        ShowLoading();
        var createSucceeded = false;
        try
        {
            var api = new ApiClient3();
            var accessToken = await api.ChangePasswordAsync(email, activationEdit.Text, password, CancellationToken.None);
            SettingsManager.Instance.Settings.Account.AccessToken = accessToken;
            SettingsManager.Instance.Settings.Save();
            createSucceeded = true;
        }
        catch (Exception e)
        {
            if (e is WebException)
            {
                ShowMessage(StringTable.GetString(96805));
            }
            else if (e is ApiException)
            {
                ShowMessage(e.Message);
            }
            else
            {
                ShowMessage(StringTable.GetString(96959));
                Diagnostics2.ReportException(e);
            }
            System.Diagnostics.Trace.TraceError(StringTable.GetString(96930) + e.Message);
            SetCreateAccountEnabled(true);
        }
        // Reached on both success and failure because the catch does not rethrow, so the loading
        // indicator is hidden before the event fires.
        HideHud();

        if (createSucceeded)
        {
            PasswordChanged?.Invoke(this, null);
        }
    }

    private void SetCreateAccountEnabled(bool enabled)
    {
        passwordEdit.Enabled = enabled;
        password2Edit.Enabled = enabled;
        activationEdit.Enabled = enabled;
        createButton.Enabled = enabled;
        IsBackBlocked = !enabled;
    }

    private void CheckSaveButton()
    {
        // Only emptiness is checked here; length and matching are checked on click.
        createButton.Enabled = passwordEdit.Text != "" && password2Edit.Text != "" && activationEdit.Text != "";
    }
}
