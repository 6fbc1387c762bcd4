/*
 * Drives a staged device sequence across screens and reports the outcome through the Failed or
 * Loaded event. Load connects if SettingsManager has no interface, then shows a 30-second
 * countdown; only that countdown's Failed event moves on to a scan screen, whose Cancelled event
 * resets the link and starts a 10-second countdown. The second countdown's Failed event opens
 * another scan screen, and its Cancelled event checks the link, raising Loaded only when the link
 * is inactive. Every other exit, and any caught exception, raises Failed, and most also show an
 * alert dialog.
 */
using System;
using EvbeFen.Android.Viewtiful;
using Android.App;

internal class PageLoader
{
    readonly string deviceName;
    readonly NavigationController navigationController;

    public event EventHandler Failed;

    public event EventHandler Loaded;

    public PageLoader(string deviceName, NavigationController
    navigationController
)
    {
        // Both arguments are required; a null one throws before any connection or screen is
        // touched.
        this.deviceName = deviceName ?? throw new ArgumentNullException(StringTable.GetString(99750));
        this.navigationController = navigationController ?? throw new ArgumentNullException(StringTable.GetString(99786));
    }
    /// <summary>
    /// Callers cannot await or catch from this async void method, so each exception is turned into
    /// Failed plus an error dialog here.
    /// </summary>
    public async void Load()
    {
        try
        {
            if (!SettingsManager.Instance.HasInterface)
            {
                await SettingsManager.Instance.ConnectAsync(deviceName);
            }

            var countdown = new CountdownScreen()
            {
                Seconds = 30
            };

            // A countdown that runs out counts as an abort, raising Failed with no dialog.
            countdown.Completed += OnAborted;

            navigationController.ReplaceTopViewController(countdown, true);
            countdown.Cancelled += OnFirstCountdownCancelled;
            // Only this event advances the sequence, to the first scan screen.
            countdown.Failed += OnFirstCountdownFailed;
        }
        catch (Exception ex)
        {
            RaiseFailed();
            ShowError(ex.Message);
        }
    }

    private void OnFirstCountdownCancelled(object sender, EventArgs
    e
)
    {
        RaiseFailed();
        ShowDefaultError();
    }

    private void OnFirstCountdownFailed(object sender, EventArgs
    e
)
    {
        try
        {
            var scanScreen
            = new DeviceScanScreen()
            {
                DeviceName = deviceName
            };

            // Cancelling this scan is the path forward to the second stage; Finished aborts
            // instead.
            scanScreen.Cancelled += HandleContentOpened;
            navigationController.ReplaceTopViewController(scanScreen, true);
            scanScreen.Finished += OnAborted;
        }
        catch (Exception ex)
        {
            RaiseFailed();
            ShowError(ex.Message);
        }
    }

    private async void HandleContentOpened(object sender, EventArgs
    e
)
    {
        try
        {
            if (!SettingsManager.Instance.HasInterface)
            {
                await SettingsManager.Instance.ConnectAsync(deviceName);
            }

            // The link is reset here, and HandleDetailOpened later fails if IsLinkActive reports
            // it active again.
            SettingsManager.Instance.ResetLink();

            var countdown = new CountdownScreen()
            {
                Seconds = 10
            };

            countdown.Completed += OnAborted;

            navigationController.ReplaceTopViewController(countdown, true);
            countdown.Cancelled += OnSecondCountdownCancelled;
            countdown.Failed += OnSecondCountdownFailed;
        }
        catch (Exception ex)
        {
            RaiseFailed();
            ShowError(ex.Message);
        }
    }

    private void OnSecondCountdownCancelled(object sender, EventArgs
    e
)
    {
        RaiseFailed();
        ShowDefaultError();
    }

    private void OnSecondCountdownFailed(object sender, EventArgs
    e
)
    {
        try
        {
            var scanScreen
            = new DeviceScanScreen()
            {
                DeviceName = deviceName
            };

            scanScreen.Cancelled += HandleDetailOpened;
            navigationController.ReplaceTopViewController(scanScreen, true);
            scanScreen.Finished += OnAborted;
        }
        catch (Exception ex)
        {
            RaiseFailed();
            ShowError(ex.Message);
        }
    }

    private async void HandleDetailOpened(object sender, EventArgs
    e
)
    {
        // Assigned inside the try but tested after it, so an exception returns early and the link
        // result is used only once the connection succeeded.
        bool linkActive;

        try
        {
            if (!SettingsManager.Instance.HasInterface)
            {
                await SettingsManager.Instance.ConnectAsync(deviceName);
            }

            linkActive = SettingsManager.Instance.IsLinkActive();
        }
        catch (Exception ex)
        {
            RaiseFailed();
            ShowError(ex.Message);

            return;
        }

        // An active link gets its own error message; only an inactive link reaches Loaded.
        if (linkActive)
        {
            RaiseFailed();
            ShowError(StringTable.GetString(101300));

            return;
        }

        Loaded?.Invoke(this, null);
    }

    void OnAborted(object sender, EventArgs
    e
) => RaiseFailed();

    void ShowDefaultError() => ShowError(StringTable.GetString(99341));

    void RaiseFailed() => Failed?.Invoke(this, null);

    /// <summary>
    /// The button's handler is empty, so pressing it only dismisses the dialog, which uses the
    /// navigation controller's Activity as its context.
    /// </summary>
    void ShowError(string message)
        => new AndroidX.AppCompat.App.AlertDialog.Builder(navigationController.Activity)
        .SetTitle(StringTable.GetString(101150))
        .SetMessage(message)
        .SetPositiveButton(StringTable.GetString(101161), delegate { })
        .Create()
        .Show();
}
