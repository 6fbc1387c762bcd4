using System;
using System.Net;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Widget;

/// <summary>
/// Generation B's change of the cloud account's password (the cloud account screen starts it): the
/// current password and the new one twice; on success the new access token is saved and the screen
/// returns Result.Ok.
/// </summary>
[Activity(Label = "Change password")]
class CloudChangePasswordActivity : PresenterActivity
{
    private EditText oldPasswordText;
    private EditText newPasswordText;
    private EditText repeatPasswordText;
    private Button saveButton;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(DrareTo.Resource.Layout.cloud_change_password);
        SetActionBar(FindViewById<Toolbar>(DrareTo.Resource.Id.ActionBarToolbar));
        oldPasswordText = FindViewById<EditText>(DrareTo.Resource.Id.ChangePasswordOld);
        newPasswordText = FindViewById<EditText>(DrareTo.Resource.Id.ChangePasswordNew);
        repeatPasswordText = FindViewById<EditText>(DrareTo.Resource.Id.ChangePasswordRepeat);
        saveButton = FindViewById<Button>(DrareTo.Resource.Id.ChangePasswordSave);
        saveButton.Click += (_, _) => ChangePasswordAsync().Forget();
        SetResult(Result.Canceled);
    }

    private async System.Threading.Tasks.Task ChangePasswordAsync()
    {
        var newPassword = newPasswordText.Text;
        if (repeatPasswordText.Text != newPassword)
        {
            ShowAlert(ResourceText.GetString(873323));
            return;
        }

        saveButton.Enabled = false;
        try
        {
            var settings = LoggingPreferencesManager.Instance.Settings;
            settings.Account.AccessToken = await new CloudApiClient().UpdatePasswordWithOldPassword(settings.Account.Email, oldPasswordText.Text, newPassword, CancellationToken.None);
            settings.Save();
            SetResult(Result.Ok);
            Finish();
        }
        catch (Exception ex)
        {
            saveButton.Enabled = true;
            if (ex is WebException)
                ShowAlert(ResourceText.GetString(873277));
            else if (ex is ApiException)
                ShowAlert(ex.Message);
            else
            {
                ShowAlert(ResourceText.GetString(872694));
                Diagnostics2.ReportException(ex, null);
            }
        }
    }
}
