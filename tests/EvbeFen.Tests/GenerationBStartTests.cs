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

    // The main loop run, waiting for posts, until done holds or ten seconds have passed.
    internal static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++, RunLoop()) Looper.MainLooper.WaitForPost(50);
    }

    static Application Start()
    {
        Looper.PrepareMainLooper();
        if (ActivityThread.Current.Application is not MainApplication)
            ActivityThread.Current.Bind(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
        return ActivityThread.Current.Application;
    }

    internal static void Launch(Application app)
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
        Assert.IsType<AccountPromptActivity>(ActivityThread.Current.Top);
        FinishAll();
    }

    // The log-in page's forgotten password from the account prompt, against the server (EVBEFEN_SERVER): the e-mail typed, the code it "mails"
    // (EVBEFEN_CLOUD_LOG) and a new password typed, a repeat that differs refused first; the change signs the user in.
    [Fact]
    public void AForgottenPasswordIsResetWithTheMailedCodeOnItsPage()
    {
        var app = Start();
        string email = "driver-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        System.Threading.Tasks.Task.Run(() => new CloudApiClient().CreateAccount("Dee Driver", email, "first-pass")).Wait();
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = true;
        Launch(app);
        // As the host does, only a view on screen is typed into or tapped, and a button only when enabled.
        void Tap(int id) { var button = ActivityThread.Current.Top.FindViewById<Button>(id); Assert.True(button.IsShown && button.Enabled); button.PerformClick(); RunLoop(); }
        void Type(int id, string text) { var field = ActivityThread.Current.Top.FindViewById<EditText>(id); Assert.True(field.IsShown); field.Text = text; }
        Tap(DrareTo.Resource.Id.skip_btn);
        Tap(DrareTo.Resource.Id.login_btn);
        Tap(DrareTo.Resource.Id.LoginForgotPassword);
        var page = Assert.IsType<ResetPasswordActivity>(ActivityThread.Current.Top);
        Type(DrareTo.Resource.Id.passwordReset_emailEditText, email);
        Tap(DrareTo.Resource.Id.passwordReset_resetButton);
        RunUntil(() => page.FindViewById(DrareTo.Resource.Id.reset_tokenEditText).IsShown);
        string code = null;
        RunUntil(() => (code = System.IO.File.ReadAllLines(Environment.GetEnvironmentVariable("EVBEFEN_CLOUD_LOG"))
            .LastOrDefault(l => l.StartsWith("reset code for " + email + ": "))?.Split(": ")[1]) != null);
        Type(DrareTo.Resource.Id.reset_tokenEditText, code);
        Type(DrareTo.Resource.Id.reset_newPassword, "new-pass");
        Type(DrareTo.Resource.Id.reset_newPasswordRepeat, "other-pass");
        Tap(DrareTo.Resource.Id.reset_changeButton);
        var refused = (AlertDialog)ActivityThread.Current.TopDialog;
        Assert.Equal(ResourceText.GetString(873323), SettingsTests.First<TextView>(refused.Window.DecorView).Text);
        refused.GetButton((int)DialogButtonType.Positive).PerformClick();
        Type(DrareTo.Resource.Id.reset_newPasswordRepeat, "new-pass");
        Tap(DrareTo.Resource.Id.reset_changeButton);
        RunUntil(() => ActivityThread.Current.Top is EcuConnectActivity);
        Assert.IsType<EcuConnectActivity>(ActivityThread.Current.Top);
        Assert.Equal(email, LoggingPreferencesManager.Instance.Settings.Account.Email);
        Assert.False(string.IsNullOrEmpty(System.Threading.Tasks.Task.Run(() => new CloudApiClient().Login(email, "new-pass")).Result));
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

    // A screen restored with its saved state after the process was killed (its presenters gone with it) starts
    // afresh: My files' flash files list their file again.
    [Fact]
    public void AScreenRestoredAfterTheProcessWasKilledStartsAfresh()
    {
        var app = Start();
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        Launch(app);
        TuningFiles.EnsureDirectories();
        string path = System.IO.Path.Combine(TuningFiles.MapFilesDirectory, ResourceText.GetString(868511) + ResourceText.GetString(870251));
        System.IO.File.WriteAllText(path, "");
        try
        {
            app.StartActivity(new Intent(app, typeof(MyFilesActivity)).PutExtra("listType", (int)ProcessingStep.Step3));
            RunLoop();
            var files = Assert.IsType<MyFilesActivity>(ActivityThread.Current.Top);
            // With an account the list comes once the cloud's files are synchronised.
            RunUntil(() => files.FindViewById<ListView>(DrareTo.Resource.Id.ListItems).Adapter != null);
            ((System.Collections.IDictionary)typeof(PresenterActivity).GetField("_presenters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
            files.Recreate();
            RunLoop();
            var restored = Assert.IsType<MyFilesActivity>(ActivityThread.Current.Top);
            Assert.NotSame(files, restored);
            var list = restored.FindViewById<ListView>(DrareTo.Resource.Id.ListItems);
            RunUntil(() => list.Adapter != null);
            var adapter = Assert.IsType<LogEntryAdapter>(list.Adapter);
            Assert.Contains(Enumerable.Range(0, adapter.Count), i => adapter[i].Source.Name == path);
        }
        finally
        {
            FinishAll();
            System.IO.File.Delete(path);
        }
    }
}
