using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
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
        public ThemeColorSet AppTheme => CurrentTheme;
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
        activity.SetTheme(app.CurrentTheme.StyleResourceId);
        var navigation = new NavigationController(first) { Activity = activity };
        navigation.InvokeInit();
        navigation.DoLoadView();
        Assert.IsType<NavyTheme>(first.AppTheme);

        app.ApplyTuner(ThemeKind.DarkGreen);
        var second = new Screen();
        navigation.PushViewController(second, false);
        Assert.IsType<DarkGreenTheme>(second.AppTheme);
        Assert.IsType<NavyTheme>(first.AppTheme);
    }
    // "Open with": a file's VIEW intent reaches generation A's launcher, which imports only dashboards (.edf):
    // any other file is refused as unknown, and an .edf without its dashboard is refused with the reason.
    [Fact]
    public void OpeningAFileWithTheAppImportsOnlyADashboardPackage()
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.IsFirstRun = false;
        string Open(string name, byte[] content)
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + name);
            System.IO.File.WriteAllBytes(path, content);
            ActivityThread.Current.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(new Uri(path).AbsoluteUri)), null, -1);
            while (Looper.MainLooper.RunPending() > 0) { }
            System.IO.File.Delete(path);
            var dialog = ActivityThread.Current.TopDialog;
            dialog.Dismiss();
            return First<TextView>(dialog.Window.DecorView).Text;
        }
        Assert.Equal("Unknown", Open(".elp", new byte[] { 1 }));
        Assert.IsType<DrareTo.MainActivity>(ActivityThread.Current.Top);
        var package = new System.IO.MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(package, System.IO.Compression.ZipArchiveMode.Create, true))
            zip.CreateEntry("other.txt");
        Assert.Equal("Tune file could not be found in the zip package.", Open(".edf", package.ToArray()));
        ActivityThread.Current.Top.Finish();
        while (Looper.MainLooper.RunPending() > 0) { }
    }

    static T First<T>(Android.Views.View view) where T : Android.Views.View =>
        view as T ?? (view is Android.Views.ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => First<T>(group.GetChildAt(i))).FirstOrDefault(v => v != null) : null);
}

public class GenerationBSessionTests
{
    class Session : VehicleSessionBase<DrareTo.Settings>
    {
        public Session() { Settings = new DrareTo.Settings(); }
        protected override IEcuConnection CreateDemoConnection(EcuProfile profile) => null;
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
