using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xunit;

// Generation B's start as the host plays it: MainApplication is created and started, then the launcher.
[Collection("Android device")]
public class EcuConnectStartTests
{
    static void RunLoop()
    {
        while (Looper.MainLooper.RunPending() > 0) { }
    }

    [Fact]
    public void MainApplicationStartsAndEcuConnectActivityShows()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
        var start = Assert.IsType<EcuConnectActivity>(ActivityThread.Current.Top);
        Assert.NotNull(start.FindViewById<Button>(DrareTo.Resource.Id.ButtonConnect));

        // The stand-in interface (EVBEFEN_ADAPTER) is plugged in over USB: the one adapter is taken at once.
        start.FindViewById<Button>(DrareTo.Resource.Id.ButtonConnect).PerformClick();
        RunLoop();
        var hub = Assert.IsType<MainActivity>(ActivityThread.Current.Top);
        Assert.NotNull(hub.FindViewById<Button>(DrareTo.Resource.Id.ButtonRetry));
        // The hub connects off the main thread; its run ends in the details or the feature list.
        for (int i = 0; i < 200 && hub.FindViewById(DrareTo.Resource.Id.LayoutMessage).Visibility == Android.Views.ViewStates.Visible; i++)
        {
            Looper.MainLooper.WaitForPost(50);
            RunLoop();
        }
        hub.Finish();
        RunLoop();
        start.Finish();
        RunLoop();
    }
}
