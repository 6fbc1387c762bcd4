using System;
using Android.App;
using Android.Runtime;
using Android.Widget;
using AndroidX.AppCompat.App;
using EvbeFen.Android.Viewtiful;
using Xunit;

// The tests that bind the app to the one stand-in device run one at a time.
[Collection("Android device")]
public class ShellTests
{
    class Screen : HudViewControllerBase
    {
        public ThemeColorSet AppTheme => AppStore;
        public override void LoadView() => View = new FrameLayout(Activity);
    }

    [Fact]
    public void ScreensTakeTheThemeOfTheTunerTheAppLastApplied()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        app.ApplyTuner(ThemeKind.Navy);
        var first = new Screen();
        var activity = new AppCompatActivity();
        activity.SetTheme(app.ViewtifulSettings.StyleResourceId);
        var navigation = new NavigationController(first) { Activity = activity };
        navigation.InvokeInit();
        navigation.DoLoadView();
        Assert.IsType<NavyTheme>(first.AppTheme);

        app.ForegroundActivityCount(ThemeKind.DarkGreen);
        var second = new Screen();
        navigation.PushViewController(second, false);
        Assert.IsType<DarkGreenTheme>(second.AppTheme);
        Assert.IsType<NavyTheme>(first.AppTheme);
    }
}
