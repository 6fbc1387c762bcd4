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

public class GenerationBSessionTests
{
    class Session : VehicleSessionBase<DrareTo.Settings>
    {
        public Session() { Settings = new DrareTo.Settings(); }
        protected override IEcuConnection CreateProcessor(EcuProfile profile) => null;
    }

    class Link : ChannelBase
    {
        public override bool IsActive => false;
        public override event EventHandler StateChanged;
        public void Lose() => StateChanged?.Invoke(this, EventArgs.Empty);
        public override string[] GetNames() => new string[0];
        public override SecureChannel Open(string name) => null;
        public override void Start() { }
        public override void Stop() { }
        public override void Close() { }
    }

    [Fact]
    public void ALostLinkInsideBatchesIsReportedOnceWhenTheOutermostEnds()
    {
        Dispatcher.Initialize(new Application());
        var session = new Session();
        var link = new Link();
        session.Connections = link;
        int changes = 0;
        session.Changed += (sender, e) => changes++;
        Assert.Throws<InvalidOperationException>(() => session.EndBatch());

        session.BeginBatch();
        session.BeginBatch();
        link.Lose();
        link.Lose();
        session.EndBatch();
        Assert.Equal(0, changes);
        session.EndBatch();
        Assert.Equal(1, changes);

        link.Lose();
        Assert.Equal(2, changes);
    }
}

[Collection("Android device")]
public class GenerationBStartTests
{
    [Fact]
    public void OnlyParameterMapsAreClaimedAndOneThatFailsToInstallIsShownAsAnError()
    {
        Dispatcher.Initialize(new Application());
        var manager = LoggingPreferencesManager.Instance;
        var notices = new System.Collections.Generic.List<NotificationEventArgs>();
        manager.DataChanged += (sender, e) => notices.Add(e);

        Assert.False(manager.CanHandle("map.edf"));
        Assert.Empty(notices);
        Assert.True(manager.CanHandle(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no such map.PDM")));
        var notice = Assert.Single(notices);
        Assert.True(notice.IsPersistent);
        Assert.Equal(5000, notice.TimeoutMs);
    }
}
