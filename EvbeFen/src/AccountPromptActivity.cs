/*
 * Shows an account screen with login, register and skip buttons and routes the user onward from
 * whichever they choose. Login and register open their screens through StartSignInType with
 * distinct request codes, and OnActivityResult reads the results that come back. An OK result from
 * register, login or password reset, or a tap on skip, ends in PreLoad, which starts
 * EcuConnectActivity in a fresh task. A login result code of 3 chains into the password reset
 * screen, whose OK result also reaches PreLoad.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrareTo.Droid;
using System;

[Activity(Label = "EvbeFen Account")]
class AccountPromptActivity : PresenterActivity
{
    /// <summary>
    /// These request codes let OnActivityResult tell which screen returned, so their values must
    /// stay distinct.
    /// </summary>
    private const int RC_Register = 0;
    private const int RC_Login = 1;
    private const int RC_PasswordReset = 2;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When IsLaunchRedirected is set after base setup, the layout and click handlers are never
        // wired up.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.activity_account_prompt);
        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
        FindViewById<Button>(Resource.Id.login_btn).Click += OnLoginBtnClicked;

        FindViewById<Button>(Resource.Id.register_btn).Click += OnRegisterBtnClicked;

        FindViewById<Button>(Resource.Id.skip_btn).Click += OnAnonBtnClicked;

    }
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        
        // Cancelled results and unknown request codes fall through with no action, leaving this
        // prompt on screen.
        switch (requestCode)
        {
            case RC_Register:
            case RC_PasswordReset:
                if (resultCode == Result.Ok)
                {
                    PreLoad();
                }
                break;
            case RC_Login:
                if (resultCode == Result.Ok)
                {
                    PreLoad();
                }
                else if (resultCode == (Result)3)
                {
                    StartSignInType(typeof(ResetPasswordActivity), RC_PasswordReset);
                }
                break;
            default:
                break;
        }
           
    }

    private void OnLoginBtnClicked(object sender, EventArgs e) 
    {
        StartSignInType(typeof(LoginActivity), RC_Login);
    }

    private void OnRegisterBtnClicked(object sender, EventArgs e) 
    {
        StartSignInType(typeof(CreateAccountActivity), RC_Register);
    }

    private void OnAnonBtnClicked(object sender, EventArgs e)
    {
        PreLoad();
    }

    private void StartSignInType(System.Type type, int requestCode) 
    {
        Intent intent = new Intent(this, type);
        intent.PutExtra("ShowImmediately", true);
        StartActivityOnce(intent, requestCode, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.slidein_right, Resource.Animation.slideout_left).ToBundle());
    }

    private void PreLoad()
    {
        Intent intent = new Intent(this, typeof(EcuConnectActivity));
        // ClearTask with NewTask starts the connect screen as the root of a new task, removing
        // this prompt and any screens beneath it.
        intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
        StartActivityOnce(intent, ActivityOptions.MakeCustomAnimation(this, Android.Resource.Animation.FadeIn, Android.Resource.Animation.FadeOut).ToBundle());
    }

    public override void Finish()
    {
        base.Finish();
        // This runs after base.Finish so the closing slide goes the opposite way to the opening
        // slide used in StartSignInType.
        OverridePendingTransition(Resource.Animation.slidein_left, Resource.Animation.slideout_right);
    }
}
