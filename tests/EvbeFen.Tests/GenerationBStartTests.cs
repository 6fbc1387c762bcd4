using System;
using System.Linq;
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
    // The main loop run until nothing is posted (the other screen tests use it, and FinishAll, too).
    internal static void RunLoop()
    {
        while (Looper.MainLooper.RunPending() > 0) { }
    }

    static Application Start()
    {
        Looper.PrepareMainLooper();
        if (ActivityThread.Current.Application is not MainApplication)
            ActivityThread.Current.Bind(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
        return ActivityThread.Current.Application;
    }

    static void Launch(Application app)
    {
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
    }

    internal static void FinishAll()
    {
        while (ActivityThread.Current.Top is Activity top)
        {
            top.Finish();
            RunLoop();
        }
    }

    [Fact]
    public void MainApplicationStartsAndEcuConnectActivityShows()
    {
        var app = Start();
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        Launch(app);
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
        // It read the vehicle over the link, which it does not recognise (its recognition list is not in the code).
        Assert.Equal(ResourceText.GetString(844017), hub.FindViewById<TextView>(DrareTo.Resource.Id.LabelDetailsTitle).Text);
        FinishAll();
    }

    [Fact]
    public void TheFirstRunOpensTheTunerChoiceAloneAndSkippingItLeadsToTheAccountPrompt()
    {
        var app = Start();
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = true;
        Launch(app);
        var choice = Assert.IsType<TunerSelectionActivity>(ActivityThread.Current.Top);
        Assert.DoesNotContain(ActivityThread.Current.Activities, a => a is EcuConnectActivity);
        Assert.False(LoggingPreferencesManager.Instance.Settings.IsFirstRun);

        choice.FindViewById<Button>(DrareTo.Resource.Id.skip_btn).PerformClick();
        RunLoop();
        Assert.IsType<AccountActivity2>(ActivityThread.Current.Top);
        FinishAll();
    }

    [Fact]
    public void TheWarningShowsTheMessageTheHubPutsInItsIntent()
    {
        var app = Start();
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        Launch(app);
        var intent = new Intent(app, typeof(WarningActivity)).PutExtra(ResourceText.GetString(850700), "<b>Low</b> fuel");
        app.StartActivity(intent);
        RunLoop();
        var warning = Assert.IsType<WarningActivity>(ActivityThread.Current.Top);
        Assert.Equal("Low fuel", warning.FindViewById<TextView>(DrareTo.Resource.Id.tv_warning).Text);
        FinishAll();
    }
}
