/*
 * Shows the stored account's state and sends the user to sign-up, login, account, password-change
 * or switch-account screens. Which controls are visible depends only on whether the saved settings
 * hold an access token; this is recomputed when the view loads and after logout. Each button
 * pushes a child screen onto the navigation controller and subscribes to that screen's events, and
 * most of those events pop back to this page. Logout sends a request with the current token, then
 * clears and saves the local account even if that request fails.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeFen.Android.Viewtiful;

using Microsoft.AppCenter.Analytics;

using static StringTable;
using static SettingsManager;

class AccountPage : HudViewControllerBase
{
    protected override int LayoutId => 
        Resource.Layout.account_screen;
    protected override int ToolbarId => 
        Resource.Id.screen_toolbar;

    [ Bind( Resource.Id.content_view ) ] private Android.Views.View contentView { get; set; } = null;
    [ Bind( Resource.Id.account_email_label ) ] private Android.Widget.TextView emailLabel { get; set; } = null;
    [ Bind( Resource.Id.sign_up_button ) ] private Android.Widget.Button signUpButton { get; set; } = null;
    [ Bind( Resource.Id.login_button ) ] private Android.Widget.Button loginButton { get; set; } = null;
    [ Bind( Resource.Id.register_button ) ] private Android.Widget.Button changePasswordButton { get; set; } = null;
    [ Bind( Resource.Id.log_out_button ) ] private Android.Widget.Button logOutButton { get; set; } = null;
    [ Bind( Resource.Id.switch_account_button ) ] private Android.Widget.Button switchAccountButton { get; set; } = null;
    /// <summary>
    /// A non-null token alone counts as logged in; the email is not checked.
    /// </summary>
    private bool isLoggedIn => Instance.Settings.Account.AccessToken != null;

    public override void Init() { base.Init(); this.Title = StringTable.GetString( 82020 ); }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Handlers are attached here, after base.ViewDidLoad has filled the bound views, because
        // the buttons would still be null before then.
        this.switchAccountButton.Click += this.OnSwitchAccountClicked;
        this.logOutButton.Click += this.OnLogOutClicked;
        this.loginButton.Click += this.OnLoginClicked;
        this.changePasswordButton.Click += this.OnChangePasswordClicked;
        this.signUpButton.Click += this.OnSignUpClicked;

        InsetsExtensions.SetInsetsPadding( this.contentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable );

        // Runs last so the first frame already shows the controls that match the saved account.
        this.UpdateAccountViews();
    }

    private void OnSignUpClicked( object sender, System.EventArgs e )
    {
        var vc = new SignUpScreen();
        vc.SubmitCompleted += this.OnSignUpCompleted;
        this.NavigationController.PushViewController( vc, true );
    }

    private void OnLoginClicked( object sender, System.EventArgs e )
    {
        var vc = new LoginScreen();
        // The two events end differently: success pops back to this page, while cancelling opens
        // the account screen through ShowAccount.
        vc.Authenticated += this.OnLoginAuthenticated;
        vc.Cancelled += this.OnLoginCancelled;
        this.NavigationController.PushViewController( vc, true );
    }

    private void ShowAccount()
    {
        var vc = new AccountActivity();
        vc.AccountChanged += this.OnAccountChanged;
        this.NavigationController.PushViewController( vc, true );
    }

    private void OnChangePasswordClicked( object sender, System.EventArgs e )
    {
        var vc = new ChangePasswordActivity();
        vc.PasswordChanged += this.OnPasswordChanged;
        this.NavigationController.PushViewController( vc, true );
    }

    private void OnLogOutClicked( object sender, System.EventArgs e ) =>
        TaskExtensions.Forget( this.LogOutAsync() );

    private void OnSwitchAccountClicked( object sender, System.EventArgs e )
    {
        var vc = new LoginScreen();
        // Only Authenticated is handled here, so cancelling this login does not open the account
        // screen the way OnLoginClicked does.
        vc.Authenticated += this.OnLoginCompleted;
        this.NavigationController.PushViewController( vc, true );
    }

    private async Task LogOutAsync()
    {
        this.ShowLoading();
        // Blocks back navigation while the request is in flight, so the user stays on this page
        // until the local account has been cleared.
        this.IsBackBlocked = true;

        try
        {
            var rm = new ApiClient3 { Token = Instance.Settings.Account.AccessToken };
            await rm.cloudRequestApi(default);
        }
        catch ( Exception ex )
        {
            // The exception is logged and swallowed, so a network failure still lets the local
            // logout below run.
            Trace.TraceError( StringTable.GetString( 82132 ) + ex.Message );
        }

        // Clearing must come before Save so the persisted settings no longer hold the token, and
        // before UpdateAccountViews so isLoggedIn reads false.
        Instance.Settings.Account.Clear();
        Instance.Settings.Save();
        this.IsBackBlocked = false;
        this.UpdateAccountViews();
        this.HideHud();
    }

    private void UpdateAccountViews()
    {
        var hasUsername = this.isLoggedIn;
        // Logged out, the label is both emptied and hidden, so no earlier email stays on screen.
        this.emailLabel.Text = hasUsername ? Instance.Settings.Account.Email : "";
        this.emailLabel.Visibility = hasUsername ? ViewStates.Visible : ViewStates.Gone;
        // The two groups are mutually exclusive: logged out shows only sign up and login, and
        // logged in shows email, change password, log out and switch account.
        this.signUpButton.Visibility = hasUsername ? ViewStates.Gone : ViewStates.Visible;
        this.loginButton.Visibility = hasUsername ? ViewStates.Gone : ViewStates.Visible;
        this.changePasswordButton.Visibility = hasUsername ? ViewStates.Visible : ViewStates.Gone;
        this.logOutButton.Visibility = hasUsername ? ViewStates.Visible : ViewStates.Gone;
        this.switchAccountButton.Visibility = hasUsername ? ViewStates.Visible : ViewStates.Gone;
    }

    private void OnSignUpCompleted( object sender, System.EventArgs e ) =>
        this.NavigationController.PopToViewController( this, true );

    private void OnLoginAuthenticated( object sender, System.EventArgs e ) =>
        this.NavigationController.PopToViewController( this, true );

    private void OnLoginCancelled( object sender, System.EventArgs e ) => this.ShowAccount();

    private void OnAccountChanged( object sender, System.EventArgs e ) =>
        this.NavigationController.PopToViewController( this, true );

    private void OnPasswordChanged( object sender, System.EventArgs e ) =>
        this.NavigationController.PopToViewController( this, true );

    private void OnLoginCompleted( object sender, System.EventArgs e ) =>
        this.NavigationController.PopToViewController( this, true );
}
