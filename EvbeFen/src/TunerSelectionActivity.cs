/*
 * Lets the user either pick a tuner ROM through TunerChooserActivity or skip, and both paths
 * continue to AccountPromptActivity. Picking opens the chooser under RC_ROMSelect, and only an OK
 * result from it moves on through CurrentROMLoaded. Skipping first clears the stored tuner setting
 * and saves the preferences, then moves on the same way.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System;
using Android.Runtime;
using Android.Widget;
using Android.Content;
using DrareTo.Droid;

[Activity(Label = "Tuner selection")]
class TunerSelectionActivity : PresenterActivity
{
    private const int RC_ROMSelect = 0;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When IsLaunchRedirected is set, the layout and buttons are not set up.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.activity_tuner_selection);
        FindViewById<Button>(Resource.Id.skip_btn).Click += OnSkipBtnClicked;
        FindViewById<Button>(Resource.Id.new_rom_btn).Click += OnNewRomBtnClicked;
        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) 
    {
        switch (requestCode)
        {
            case RC_ROMSelect:
                // A cancelled chooser leaves this screen showing, so the user can pick again or
                // skip.
                if (resultCode == Result.Ok)
                {
                    CurrentROMLoaded();
                }
                break;
            default:
                break;
        }
    }

    private void OnNewRomBtnClicked(object sender, EventArgs e) 
    {
        Intent intent = new Intent(this, typeof(TunerChooserActivity));
        intent.PutExtra("ShowImmediately", true);
        StartActivityOnce(intent, RC_ROMSelect, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.slidein_right, Resource.Animation.slideout_left).ToBundle());
    }

    private void OnSkipBtnClicked(object sender, EventArgs e)
    {
        // The tuner setting is cleared and saved before CurrentROMLoaded runs, so the empty choice
        // is stored before the account screen opens.
        LoggingPreferencesManager.Instance.Settings.Tuner.Clear();
        LoggingPreferencesManager.Instance.Settings.Save();
        CurrentROMLoaded();
    }

    private void CurrentROMLoaded() 
    {
        // Unlike PreLoad in the account screen, no task flags are added here, and no
        // ShowImmediately extra is set.
        Intent intent = new Intent(this, typeof(AccountPromptActivity));
        StartActivityOnce(intent, ActivityOptions.MakeCustomAnimation(this, Resource.Animation.slidein_right, Resource.Animation.slideout_left).ToBundle());
    }
}
