/*
 * Entry screen that offers sign-up, login or skipping straight to HomeScreen. Sign-up and login
 * push their own screens and subscribe to the events those screens raise. A completed sign-up, a
 * successful login, or an account change after a cancelled login all end in ShowHome.
 */
using System;

using Android.App;
using Android.Util;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views.InputMethods;
using AndroidX.AppCompat.App;

using ZXing.Net.Mobile.Android;

using EvbeFen.Android.Viewtiful;

using static StringTable;

class WelcomeScreen : NavigationActivity
{
    protected override int LayoutId => Resource.Layout.main_view_controller3_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View ContentView { get; set; }

    [Bind(Resource.Id.sign_up_button)] 
	Button SignUpButton { get; set; }

    [Bind(Resource.Id.login_button)]
	Button LoginButton { get; set; }

    [Bind(Resource.Id.skip_button)]
    Button SkipButton { get; set; }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        LoginButton.Click += OnLoginClicked;
        SkipButton.Click += OnSkipClicked;
        SignUpButton.Click += OnSignUpClicked;

        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    }

    void OnSignUpClicked(object sender, EventArgs e)
    {
        var signUpScreen = new SignUpScreen
        {
            HideTitle = true
        };

        signUpScreen.SubmitCompleted += OnSignUpCompleted;

        NavigationController.PushViewController(signUpScreen, true);
    }

    void OnSignUpCompleted(object sender, EventArgs e)
    {
        ShowHome();
    }

    void OnLoginClicked(object sender, EventArgs e)
    {
        var loginScreen = new LoginScreen
        {
            HideTitle = true
        };

        loginScreen.Authenticated += OnAuthenticated;
        loginScreen.Cancelled += OnLoginCancelled;

        NavigationController.PushViewController(loginScreen, true);
    }

    void OnAuthenticated(object sender, EventArgs e)
    {
        ShowHome();
    }

    /// <summary>
    /// Cancelling login pushes an AccountActivity, and its AccountChanged event also leads to
    /// ShowHome.
    /// </summary>
    void OnLoginCancelled(object sender, EventArgs e)
    {
        var accountScreen = new AccountActivity();
        
        accountScreen.AccountChanged += OnAccountChanged;
        NavigationController.PushViewController(accountScreen, true);
    }
    void OnAccountChanged(object sender, EventArgs e)
    {
        ShowHome();
    }

    /// <summary>
    /// Pushes a new HomeScreen onto the existing stack, whereas ShowHome passes it to
    /// SetViewControllers.
    /// </summary>
    void OnSkipClicked(object sender, EventArgs e)
    {
        var homeScreen = new HomeScreen();
        
        NavigationController.PushViewController(homeScreen, true);

    }

    /// <summary>
    /// Passes SetViewControllers a one-element array holding a fresh HomeScreen, which is the
    /// common end point of sign-up, login and account change.
    /// </summary>
    private void ShowHome()
    {
        ViewController[] controllers = 
        { 
            new HomeScreen() 
        };
        NavigationController.SetViewControllers(controllers, true);
    }
}
