using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using DrareTo;
using EvbeFen.Android.Viewtiful;
using Xunit;
using static EcuConnectStartTests;

[Collection("Android device")]
public class SettingsTests
{
    [Fact]
    public void ADashboardColourTypedOrPickedIsStoredAndTheDefaultSwatchClearsIt()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        var colours = new EvbeFen.XmlFiles.XmlDashboardColors();
        var list = new ColorSettingsController { Theme2 = colours };
        var navigation = Show(app, list);
        var rows = list.View.FindViewById<ListView>(Resource.Id.ListView);

        // Row 1 is the title text: a typed code is stored as "#RRGGBB" (alpha only when not opaque).
        rows.PerformItemClick(rows.GetChildAt(1), 1, 1);
        var picker = (ColorPickerScreen)navigation.TopViewController;
        picker.View.FindViewById<EditText>(Resource.Id.software_color).Text = "12AB34FF";
        Assert.Equal("#12AB34", colours.NormalTitleText);
        picker.View.FindViewById<EditText>(Resource.Id.software_color).Text = "12AB3480";
        Assert.Equal("#12AB3480", colours.NormalTitleText);
        // The default swatch clears the stored colour, so the theme's shows again.
        var swatch = (CheckableColorView)picker.View.FindViewById<FrameLayout>(Resource.Id.color_panel).GetChildAt(0);
        swatch.PerformClick();
        Assert.Null(colours.NormalTitleText);
        // A palette swatch stores its colour and takes the check from the default swatch.
        var grid = picker.View.FindViewById<GridView>(Resource.Id.color_grid);
        grid.PerformItemClick(grid.GetChildAt(0), 0, 0);
        Assert.Equal("#082938", colours.NormalTitleText);
        Assert.False(swatch.Checked);
        Assert.Equal(0, grid.CheckedItemPosition);
        navigation.PopViewController(false);

        // The background (row 0) cannot be cleared: its picker shows no default swatch.
        rows.PerformItemClick(rows.GetChildAt(0), 0, 0);
        picker = (ColorPickerScreen)navigation.TopViewController;
        Assert.Equal(ViewStates.Gone, picker.View.FindViewById<FrameLayout>(Resource.Id.color_panel).GetChildAt(0).Visibility);
    }

    static void Pick(int list, int row)
    {
        var view = ActivityThread.Current.Top.FindViewById<ListView>(list);
        view.PerformItemClick(view.GetChildAt(row), row, row);
        RunLoop();
    }

    internal static T First<T>(View view) where T : View =>
        view as T ?? (view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => First<T>(group.GetChildAt(i))).FirstOrDefault(v => v != null) : null);

    static void Answer(DialogButtonType button)
    {
        ((Android.App.AlertDialog)ActivityThread.Current.TopDialog).GetButton((int)button).PerformClick();
        RunLoop();
    }

    [Fact]
    public void MyFilesOpensAPerformanceResultKeepsItsNewCommentAndDeletesItOnlyOnConfirmation()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        // The name the results folder lists (its search pattern: the hidden strings' placeholders).
        string path = System.IO.Path.Combine(TuningFiles.CustomFilesDirectory, ResourceText.GetString(868511) + ResourceText.GetString(870263));
        new EvbeFen.XmlFiles.XmlPerfFile { Comment = "first", Results = new EvbeFen.Tools.PerfResults { Time0To60mph = 5230, SpeedMax = 212 } }.Save(path);
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
        ActivityThread.Current.Top.FindViewById<Button>(Resource.Id.ButtonFiles).PerformClick();
        RunLoop();

        // My files' row 1 is the performance results; their one file opens its details, row 4 its comment.
        Pick(Resource.Id.mainPage_listView, 1);
        Pick(Resource.Id.ListItems, 0);
        var details = Assert.IsType<PerformanceResultsActivity>(ActivityThread.Current.Top);
        Pick(Resource.Id.mylist, 4);
        First<EditText>(ActivityThread.Current.TopDialog.Window.DecorView).Text = "wet road";
        Answer(DialogButtonType.Positive);
        Assert.Equal("wet road", EvbeFen.XmlFiles.XmlPerfFile.Load(path).Comment);
        Assert.Equal("wet road", ((TextView)details.FindViewById<ListView>(Resource.Id.mylist).GetChildAt(4)).Text);

        // Delete asks first: "No" keeps the file, "Yes" deletes it and the folder's list is empty again.
        var delete = ActivityThread.Current.OptionsMenu(details).FindItem(Resource.Id.menuDelete);
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Negative);
        Assert.True(System.IO.File.Exists(path));
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Positive);
        Assert.False(System.IO.File.Exists(path));
        Assert.IsType<MyFilesActivity>(ActivityThread.Current.Top);
        Assert.Equal(0, ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.ListItems).Adapter.Count);
        while (ActivityThread.Current.Top != null)
        {
            ActivityThread.Current.Top.Finish();
            RunLoop();
        }
    }

    // A file of a kind My files lists (its folder's search pattern: the hidden strings' placeholders), opened from the start.
    static string OpenFromMyFiles(int row, int extension, string text)
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        string folder = row switch { 0 => TuningFiles.StockFilesDirectory, 2 => TuningFiles.DtcFilesDirectory, 4 => TuningFiles.MapFilesDirectory, _ => TuningFiles.BackupDirectory };
        string path = System.IO.Path.Combine(folder, ResourceText.GetString(868511) + ResourceText.GetString(extension));
        System.IO.File.WriteAllText(path, text);
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
        ActivityThread.Current.Top.FindViewById<Button>(Resource.Id.ButtonFiles).PerformClick();
        RunLoop();
        Pick(Resource.Id.mainPage_listView, row);
        Pick(Resource.Id.ListItems, 0);
        return path;
    }

    static void Comment(int list, int row, string comment)
    {
        Pick(list, row);
        First<EditText>(ActivityThread.Current.TopDialog.Window.DecorView).Text = comment;
        Answer(DialogButtonType.Positive);
    }

    [Fact]
    public void MyFilesOpensADataLogAndTroubleCodesAndKeepsTheirNewComments()
    {
        string log = OpenFromMyFiles(0, 870259, "\"" + ResourceText.GetString(847607) + "\":\"first\r\nTime,Speed\r\n0,10\r\n");
        Comment(Resource.Id.listViewLogDetails, 1, "wet road");
        Assert.Contains("\"" + ResourceText.GetString(847607) + "\":\"wet road", System.IO.File.ReadAllText(log));
        Assert.Equal("wet road", ((TextView)ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.listViewLogDetails).GetChildAt(1)).Text);
        FinishAll();

        string codes = OpenFromMyFiles(2, 870263, "<XmlDtcsFile><Comment /><EcusDtcs><XmlEcuDtcs><EcuType>Engine</EcuType><Dtcs><XmlEcuDtc><Code>P0101</Code></XmlEcuDtc></Dtcs></XmlEcuDtcs></EcusDtcs></XmlDtcsFile>");
        Comment(Resource.Id.dtcs_list, 3, "after rain");
        Assert.Equal("after rain", EvbeFen.XmlFiles.XmlDtcsFile.Load(codes).Comment);
        Assert.Equal("after rain", ((TextView)ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.dtcs_list).GetChildAt(3)).Text);
        FinishAll();
    }

    // Each kind's details delete the file My files opened them on, only on "Yes", and its list is empty again.
    [Theory]
    [InlineData(0, 870259, Resource.Id.itemDelete)]
    [InlineData(2, 870263, Resource.Id.delete_dtc_xml_file)]
    [InlineData(4, 870251, Resource.Id.MenuDeleteFiles)]
    [InlineData(5, 870233, Resource.Id.delete_file)]
    public void MyFilesDetailsDeleteTheirFileOnlyOnConfirmation(int row, int extension, int menuDelete)
    {
        string path = OpenFromMyFiles(row, extension, "<XmlDtcsFile><Comment /><EcusDtcs /></XmlDtcsFile>");
        var details = ActivityThread.Current.Top;
        var delete = ActivityThread.Current.OptionsMenu(details).FindItem(menuDelete);
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Negative);
        Assert.True(System.IO.File.Exists(path));
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Positive);
        Assert.False(System.IO.File.Exists(path));
        Assert.Equal(0, Assert.IsType<MyFilesActivity>(ActivityThread.Current.Top).FindViewById<ListView>(Resource.Id.ListItems).Adapter.Count);
        FinishAll();
    }

    // Generation B's units screen: a unit picked in its dialog is saved, and shown again when the screen reopens.
    [Fact]
    public void AUnitPickedIsSavedAndShownAgainWhenTheUnitsScreenReopens()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        LoggingPreferencesManager.Instance.Settings.Units.PressureUnit = EvbeFen.Units.Unit.Bar;
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        string Pressure()
        {
            app.StartActivity(new Intent(app, typeof(UnitsActivity)));
            RunLoop();
            var row = (ViewGroup)ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.quickSettingsFeatureList).GetChildAt(1);
            return ((TextView)row.GetChildAt(1)).Text;
        }
        Assert.Equal(UnitSettingsConverter.GetUnitName(EvbeFen.Units.Unit.Bar), Pressure());
        Pick(Resource.Id.quickSettingsFeatureList, 1);
        var choices = ((Android.App.AlertDialog)ActivityThread.Current.TopDialog).ListView;
        choices.PerformItemClick(choices.GetChildAt(1), 1, 1);
        RunLoop();
        Assert.Equal(EvbeFen.Units.Unit.Psi, DrareTo.Settings.Load().Units.PressureUnit);
        ActivityThread.Current.Top.Finish();
        RunLoop();
        Assert.Equal(UnitSettingsConverter.GetUnitName(EvbeFen.Units.Unit.Psi), Pressure());
        while (ActivityThread.Current.Top != null)
        {
            ActivityThread.Current.Top.Finish();
            RunLoop();
        }
    }

    static void OpenGenerationBsSettings()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
        var start = ActivityThread.Current.Top;
        start.OnOptionsItemSelected(ActivityThread.Current.OptionsMenu(start).FindItem(Resource.Id.MenuSettings));
        RunLoop();
    }

    static string RowValue(int row) => ((TextView)((ViewGroup)ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.ListItems).GetChildAt(row)).GetChildAt(1)).Text;

    // Generation B's settings list: the account row opens the account hub; the archive size picked is saved and shown.
    [Fact]
    public void GenerationBsAccountRowOpensTheHubAndTheArchiveSizePickedIsShown()
    {
        OpenGenerationBsSettings();
        Pick(Resource.Id.ListItems, 0);
        Assert.IsType<CloudAccountActivity>(ActivityThread.Current.Top);
        ActivityThread.Current.Top.Finish();
        RunLoop();
        Pick(Resource.Id.ListItems, 6);
        var sizes = ((Android.App.AlertDialog)ActivityThread.Current.TopDialog).ListView;
        sizes.PerformItemClick(sizes.GetChildAt(4), 4, 4);
        RunLoop();
        Assert.Equal(20 * 1024 * 1024, DrareTo.Settings.Load().MaxLogFileSize);
        Assert.Equal(SizeFormatter.Format(20 * 1024 * 1024), RowValue(6));
        FinishAll();
    }

    // Generation B's tuner row: its page lists the cloud's tuners (EVBEFEN_SERVER); the one picked is shown on the page
    // and in the settings list.
    [Fact]
    public void GenerationBsTunerRowListsTheCloudsTunersAndShowsTheOnePicked()
    {
        OpenGenerationBsSettings();
        LoggingPreferencesManager.Instance.Settings.Tuner.Clear();
        Pick(Resource.Id.ListItems, 1);
        ActivityThread.Current.Top.FindViewById<Button>(Resource.Id.ClearButton).PerformClick();
        RunLoop();
        var tuners = ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.ListItems);
        for (int i = 0; i < 100 && tuners.Count == 0; i++, RunLoop())
            Looper.MainLooper.WaitForPost(50);
        Pick(Resource.Id.ListItems, 0);
        Assert.IsType<SecondaryScreenActivity>(ActivityThread.Current.Top);
        Assert.Equal("North Tuning Ltd", ((TextView)((ViewGroup)ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.listView).GetChildAt(0)).GetChildAt(1)).Text);
        ActivityThread.Current.Top.Finish();
        RunLoop();
        Assert.Equal("North Tuning Ltd", RowValue(1));
        FinishAll();
    }

    // Generation B's tester mode row opens the tester page when tester mode is on: its switch turns resource updates
    // off; leaving tester mode turns them back on, saves both and closes the page.
    [Fact]
    public void LeavingTesterModeTurnsResourceUpdatesBackOnAndClosesThePage()
    {
        OpenGenerationBsSettings();
        LoggingPreferencesManager.Instance.Settings.TesterMode = true;
        Pick(Resource.Id.ListItems, 11);
        var list = ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.listview);
        ((Switch)list.GetChildAt(0)).PerformClick();
        Assert.False(DrareTo.Settings.Load().UseResourceUpdates);
        Pick(Resource.Id.listview, 10);
        var saved = DrareTo.Settings.Load();
        Assert.True(saved.UseResourceUpdates);
        Assert.False(saved.TesterMode);
        Assert.IsType<SettingsActivity>(ActivityThread.Current.Top);
        FinishAll();
    }

    // Generation A's Bluetooth name (InterfaceSettingsScreen.OnInterfaceNameChanged): the interface's stored passcode follows it
    // to its new name, and an older entry under that name gives way.
    [Fact]
    public void ARenamedInterfaceKeepsItsPasscodeUnderItsNewName()
    {
        var settings = new DrareTo.Settings();
        settings.SetInterfacePasscode("BT:LANSAVEX-1", "1234");
        settings.SetInterfacePasscode("BT:Garage", "9999");
        settings.ChangeInterfaceName("BT:LANSAVEX-1", "BT:Garage");
        Assert.Equal("1234", settings.PasscodeForInterface("BT:Garage"));
        Assert.Null(settings.PasscodeForInterface("BT:LANSAVEX-1"));
        Assert.Single(settings.Interfaces);
    }

    // A rename confirmed without a change keeps the interface and its stored passcode.
    [Fact]
    public void RenamingAnInterfaceToItsOwnNameKeepsItsPasscode()
    {
        var settings = new DrareTo.Settings();
        settings.SetInterfacePasscode("BT:LANSAVEX-1", "1234");
        settings.ChangeInterfaceName("BT:LANSAVEX-1", "BT:LANSAVEX-1");
        Assert.Equal("1234", settings.PasscodeForInterface("BT:LANSAVEX-1"));
    }

    // Generation A's start on its home screen, with a file made first, then the home screen's Diagnostics (My files) and its
    // row of one kind: the navigation the file screens are on.
    static NavigationController OpenMyFilesRow(int row, Action makeFile)
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.IsFirstRun = false;
        LogFiles.EnsureDirectories();
        makeFile();
        app.StartActivity(new Intent(app, typeof(DrareTo.MainActivity)));
        RunLoop();
        ActivityThread.Current.Top.FindViewById<Button>(Resource.Id.diagnostics_button).PerformClick();
        RunLoop();
        Pick(Resource.Id.item_list, row);
        return (NavigationController)((DrareTo.MainActivity)ActivityThread.Current.Top).ViewController;
    }

    static int RowShowing(int list, string text) => Enumerable.Range(0, ActivityThread.Current.Top.FindViewById<ListView>(list).ChildCount)
        .Single(i => First<TextView>(ActivityThread.Current.Top.FindViewById<ListView>(list).GetChildAt(i))?.Text == text);

    static void Type(string text)
    {
        First<EditText>(ActivityThread.Current.TopDialog.Window.DecorView).Text = text;
        Answer(DialogButtonType.Positive);
    }

    static void DeleteOnlyOnConfirmation(Func<bool> exists)
    {
        var top = ActivityThread.Current.Top;
        var delete = ActivityThread.Current.OptionsMenu(top).FindItem(Resource.Id.menu_delete);
        top.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Negative);
        Assert.True(exists());
        top.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Positive);
        Assert.False(exists());
    }

    // Generation A's My files: the results row lists the results, one opens its details, keeps a new comment, and is
    // deleted only once the question is answered yes.
    [Fact]
    public void GenerationAsFileListOpensAResultAndDeletesItOnlyOnConfirmation()
    {
        // The name the results folder lists (its search pattern: the hidden strings' placeholders).
        string path = null;
        var navigation = OpenMyFilesRow(1, () => new PerformanceFile { Comment = "dry road" }.Save(path =
            System.IO.Path.Combine(LogFiles.PerfDirectory, StringTable.GetString(140007) + StringTable.GetString(142143))));
        var files = Assert.IsType<LogListController>(navigation.TopViewController);
        Assert.Equal(1, files.View.FindViewById<ListView>(Resource.Id.item_list).Adapter.Count);
        Pick(Resource.Id.item_list, 0);
        Assert.IsType<FileDetailsScreen>(navigation.TopViewController);
        Pick(Resource.Id.item_list, RowShowing(Resource.Id.item_list, "dry road"));
        Type("wet road");
        Assert.Equal("wet road", PerformanceFile.Load(path).Comment);
        DeleteOnlyOnConfirmation(() => System.IO.File.Exists(path));
        Assert.Same(files, navigation.TopViewController);
        Assert.Equal(0, files.View.FindViewById<ListView>(Resource.Id.item_list).Adapter.Count);
        FinishAll();
    }

    // Generation A's My files: a saved log's comment row takes a new comment, which the log shows again when reopened.
    [Fact]
    public void GenerationAsLogShowsItsNewCommentWhenReopened()
    {
        string path = null;
        var navigation = OpenMyFilesRow(0, () => System.IO.File.WriteAllText(path =
            System.IO.Path.Combine(LogFiles.LogDirectory, StringTable.GetString(140007) + StringTable.GetString(140526)), "time,rpm\n0,800\n"));
        Pick(Resource.Id.item_list, 0);
        Pick(Resource.Id.comment_list, 1);
        Type("dry road");
        navigation.PopViewController(false);
        RunLoop();
        Pick(Resource.Id.item_list, 0);
        // The saved file's lines end with a hidden line end (30227), so with its placeholder the rest of the file follows.
        Assert.StartsWith("dry road", First<TextView>(ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.comment_list).GetChildAt(1)).Text);
        System.IO.File.Delete(path);
        FinishAll();
    }

    // Generation A's My files: a trouble code file's comment row takes a new comment, saved to the file.
    [Fact]
    public void GenerationAsTroubleCodeFileKeepsItsNewComment()
    {
        string path = null;
        OpenMyFilesRow(2, () => new DtcsFile { Comment = "cold start", EcusDtcs = new EcuDtcGroup[0] }.Save(path =
            System.IO.Path.Combine(LogFiles.DtcsDirectory, StringTable.GetString(140007) + StringTable.GetString(142143))));
        Pick(Resource.Id.item_list, 0);
        Pick(Resource.Id.item_list, RowShowing(Resource.Id.item_list, "cold start"));
        Type("misfire");
        Assert.Equal("misfire", DtcsFile.Load(path).Comment);
        System.IO.File.Delete(path);
        FinishAll();
    }

    // Generation A's My files: a dashboard file's details rename it, to an empty name too (the code checks none), and delete it
    // only once the question is answered yes.
    [Fact]
    public void GenerationAsDashboardFileIsRenamedEvenToNothingAndDeletedOnlyOnConfirmation()
    {
        string folder = null;
        var navigation = OpenMyFilesRow(3, () => BlockWriter.SaveVehicleData(System.IO.Directory.CreateDirectory(folder =
            System.IO.Path.Combine(BlockWriter.VehiclesRoot, "settings-test")).FullName, new DashboardFile { Name = "Main", VehicleId = StringTable.GetString(41597) }));
        var files = Assert.IsType<FileListScreen>(navigation.TopViewController);
        Pick(Resource.Id.item_list, RowShowing(Resource.Id.item_list, "Main"));
        foreach (string name in new[] { "Track day", "" })
        {
            Pick(Resource.Id.item_list, 0);
            Type(name);
            Assert.Equal(name, BlockWriter.Load(folder).Name);
        }
        DeleteOnlyOnConfirmation(() => System.IO.Directory.Exists(folder));
        Assert.Same(files, navigation.TopViewController);
        FinishAll();
    }

    // Generation A's help page (the settings list's tester mode row, out of tester mode): with no
    // tuner e-mail it says so, and a link the device has no app for is told as a message.
    [Fact]
    public void HelpTellsWhenTheTunerHasNoEmailOrNoAppOpensTheLink()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.Tuner.Email = null;
        SettingsManager.Instance.Settings.TesterMode = false;
        var list = new SettingsScreen();
        var navigation = Show(app, list);
        list.View.FindViewById<ListView>(Resource.Id.item_list).PerformItemClick(null, 8, 8);
        var help = Assert.IsType<SupportController>(navigation.TopViewController);
        string Shown(int button)
        {
            help.View.FindViewById<Button>(button).PerformClick();
            var dialog = (AndroidX.AppCompat.App.AlertDialog)ActivityThread.Current.TopDialog;
            dialog.Dismiss();
            return First<TextView>(dialog.Window.DecorView).Text;
        }
        Assert.Equal(StringTable.GetString(118382), Shown(Resource.Id.support_tuner_button));
        Assert.Equal(StringTable.GetString(118321), Shown(Resource.Id.support_link_button));
    }

    // Generation A's account page (from the settings list's account row, tagged and matched under two hidden ids): log out
    // ends signed out here even when the server call fails, and the page shows the log-in buttons again.
    [Fact]
    public void LoggingOutClearsTheAccountEvenWhenTheServerCallFails()
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.Account.Email = "driver@example.com";
        SettingsManager.Instance.Settings.Account.AccessToken = "token";
        var account = new AccountPage();
        var navigation = Show(app, account);
        Assert.Equal(ViewStates.Gone, account.View.FindViewById<Button>(Resource.Id.login_button).Visibility);
        account.View.FindViewById<Button>(Resource.Id.log_out_button).PerformClick();
        EcuConnectStartTests.RunUntil(() => SettingsManager.Instance.Settings.Account.AccessToken == null);
        Assert.Null(DrareTo.Settings.Load().Account.AccessToken);
        Assert.Equal(ViewStates.Visible, account.View.FindViewById<Button>(Resource.Id.login_button).Visibility);
        Assert.Equal(ViewStates.Gone, account.View.FindViewById<Button>(Resource.Id.log_out_button).Visibility);
    }

    // Generation A's log in (from the account page), against the server: a wrong password is refused with the server's
    // message, the right one stores the account's token and the page shows it logged in.
    [Fact]
    public void LoggingInRefusesAWrongPasswordAndStoresTheTokenOfTheRightOne()
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        string email = "gen-a-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        System.Threading.Tasks.Task.Run(() => new ApiClient3().refreshTokenApi("Dee Driver", email, "first-pass", default)).Wait();
        SettingsManager.Instance.Settings.Account.Clear();
        var account = new AccountPage();
        var navigation = Show(app, account);
        account.View.FindViewById<Button>(Resource.Id.login_button).PerformClick();
        RunLoop();
        var login = Assert.IsType<LoginScreen>(navigation.TopViewController);
        var button = login.View.FindViewById<Button>(Resource.Id.login_button);
        void LogIn(string password, Func<bool> done)
        {
            login.View.FindViewById<EditText>(Resource.Id.edit_card_entry_email).Text = email;
            login.View.FindViewById<EditText>(Resource.Id.edit_card_entry_password).Text = password;
            button.PerformClick();
            EcuConnectStartTests.RunUntil(done);
        }
        LogIn("wrong-pass", () => button.Enabled);
        var refused = ActivityThread.Current.TopDialog;
        Assert.Equal("Wrong e-mail or password", First<TextView>(refused.Window.DecorView).Text);
        refused.Dismiss();
        LogIn("first-pass", () => navigation.TopViewController == account);
        Assert.NotNull(DrareTo.Settings.Load().Account.AccessToken);
        Assert.Equal(ViewStates.Visible, account.View.FindViewById<Button>(Resource.Id.log_out_button).Visibility);
    }

    // Generation A's change password (from the account page, logged in), against the server: a repeat that differs is
    // refused before any request, a matching one changes the password, and the new one logs in.
    [Fact]
    public void ChangePasswordRefusesARepeatThatDiffersAndTheNewPasswordLogsIn()
    {
        Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        string email = "gen-a-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        SettingsManager.Instance.Settings.Account.Email = email;
        SettingsManager.Instance.Settings.Account.AccessToken =
            System.Threading.Tasks.Task.Run(() => new ApiClient3().refreshTokenApi("Dee Driver", email, "first-pass", default)).Result;
        var account = new AccountPage();
        var navigation = Show(app, account);
        account.View.FindViewById<Button>(Resource.Id.register_button).PerformClick();
        RunLoop();
        var change = Assert.IsType<ChangePasswordActivity>(navigation.TopViewController);
        change.View.FindViewById<EditText>(Resource.Id.current_password_text).Text = "first-pass";
        change.View.FindViewById<EditText>(Resource.Id.password_text).Text = "second-pass";
        var repeat = change.View.FindViewById<EditText>(Resource.Id.edit_card_entry_password_retype);
        var button = change.View.FindViewById<Button>(Resource.Id.register_button);
        repeat.Text = "second-pasz";
        button.PerformClick();
        Assert.True(button.Enabled);
        ActivityThread.Current.TopDialog.Dismiss();
        repeat.Text = "second-pass";
        button.PerformClick();
        EcuConnectStartTests.RunUntil(() => navigation.TopViewController == account);
        Assert.Same(account, navigation.TopViewController);
        Assert.False(string.IsNullOrEmpty(System.Threading.Tasks.Task.Run(() => new ApiClient3().refreshTokenusingPinApi(email, "second-pass", default)).Result));
    }

    // Generation A's new dashboard name (from the live dashboard's list): an empty name cannot be saved.
    [Fact]
    public void ANewDashboardCannotBeSavedWithAnEmptyName()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        var entry = new TextEntryController();
        var navigation = Show(app, entry);
        var name = entry.View.FindViewById<EditText>(Resource.Id.comment_text);
        var save = entry.View.FindViewById<Button>(Resource.Id.save_button);
        Assert.False(save.Enabled);
        name.Text = "Track day";
        Assert.True(save.Enabled);
        name.Text = "";
        Assert.False(save.Enabled);
    }

    // The tuner the cloud gives names the app's theme (ModelParser's six tuners are the factory's six themes).
    [Fact]
    public void TheTunerChosenGivesTheAppItsThemeAndNoTunerTheDefault()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        var manager = SettingsManager.Instance;
        manager.UpdateTunerInfo(new EvbeFen.WebApi.EvbeFenCloud.Tuner { Company = StringTable.GetString(120668) });
        app.ApplyTuner(manager.Tuner);
        Assert.IsType<NavyTheme>(app.CurrentTheme);
        manager.UpdateTunerInfo(null);
        app.ApplyTuner(manager.Tuner);
        Assert.IsType<LightThemeDefault>(app.CurrentTheme);
    }

    // Generation A's settings list: the "save trouble codes" switch is saved, and shown again when the list reopens.
    [Fact]
    public void ASettingsSwitchIsSavedAndShownAgainWhenTheListReopens()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        Switch SaveDtcs()
        {
            var screen = new SettingsScreen();
            var navigation = Show(app, screen);
            return (Switch)screen.View.FindViewById<ListView>(Resource.Id.item_list).GetChildAt(4);
        }
        bool before = SettingsManager.Instance.Settings.SaveDtcsToArchive;
        SaveDtcs().PerformClick();
        Assert.Equal(!before, DrareTo.Settings.Load().SaveDtcsToArchive);
        Assert.Equal(!before, SaveDtcs().Checked);
        SaveDtcs().PerformClick();
        Assert.Equal(before, DrareTo.Settings.Load().SaveDtcsToArchive);
    }

    // Generation A's measurement list (from the performance results' menu) opens with the saved measurements checked,
    // so going back without a change keeps them.
    [Fact]
    public void TheMeasurementListOpensWithTheSavedChecksAndBackKeepsThem()
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        var saved = new[] { PerfMeas.Time0To60mph, PerfMeas.Time0To100kph };
        SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements = saved;
        var navigation = Show(app, new SettingsScreen());
        var measurements = new MeasurementDetailController();
        navigation.PushViewController(measurements, false);
        var rows = measurements.View.FindViewById<ListView>(Resource.Id.item_list);
        Assert.Equal(new[] { 1, 6 }, Enumerable.Range(0, rows.Adapter.Count).Where(rows.IsItemChecked));
        measurements.BackPressed();
        Assert.Equal(saved, SettingsManager.Instance.Settings.PerformanceAnalyzer.SelectedMeasurements);
    }

    // A generation A screen as its navigation controller shows it.
    static NavigationController Show(ApplicationHost app, ViewController first)
    {
        var activity = new AppCompatActivity();
        activity.SetTheme(app.CurrentTheme.StyleResourceId);
        var navigation = new NavigationController(first) { Activity = activity };
        navigation.InvokeInit();
        navigation.DoLoadView();
        return navigation;
    }

    static ListView SettingsList(out NavigationController navigation)
    {
        var app = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        var screen = new SettingsScreen();
        navigation = Show(app, screen);
        return screen.View.FindViewById<ListView>(Resource.Id.item_list);
    }

    // Generation A's settings list: the log archive size picked in its row's dialog is saved and shown on the row.
    [Fact]
    public void TheLogArchiveSizePickedIsSavedAndShownOnItsRow()
    {
        var list = SettingsList(out _);
        list.PerformItemClick(list.GetChildAt(5), 5, 5);
        var sizes = ((Android.App.AlertDialog)ActivityThread.Current.TopDialog).ListView;
        sizes.PerformItemClick(sizes.GetChildAt(3), 3, 3);
        Assert.Equal(15728640, DrareTo.Settings.Load().MaxLogFileSize);
        Assert.Equal("15 MB", ((TextView)((ViewGroup)list.GetChildAt(5)).GetChildAt(1)).Text);
    }

    // Generation A's tuner page, from the settings list's tuner row, against the server: with no tuner its choice lists
    // the cloud's tuners, and the one picked is stored and its details shown when the page opens again.
    [Fact]
    public void TheTunerPagePicksACloudTunerAndShowsItsDetails()
    {
        Looper.PrepareMainLooper();
        var list = SettingsList(out var navigation);
        SettingsManager.Instance.UpdateTunerInfo(null);
        TunerSettingsController Open()
        {
            list.PerformItemClick(list.GetChildAt(1), 1, 1);
            RunLoop();
            return Assert.IsType<TunerSettingsController>(navigation.TopViewController);
        }
        var info = Open();
        var choose = info.View.FindViewById<Button>(Resource.Id.choose_tuner_button);
        Assert.Equal(ViewStates.Visible, choose.Visibility);
        choose.PerformClick();
        RunLoop();
        var tuners = Assert.IsType<TunerListController>(navigation.TopViewController).View.FindViewById<ListView>(Resource.Id.item_list);
        for (int i = 0; i < 100 && tuners.ChildCount == 0; i++)
        {
            Looper.MainLooper.WaitForPost(50);
            RunLoop();
        }
        tuners.PerformItemClick(tuners.GetChildAt(1), 1, 1);
        RunLoop();
        Assert.Same(info, navigation.TopViewController);
        Assert.Equal("Harbour Performance", DrareTo.Settings.Load().Tuner.Name);
        navigation.PopViewController(false);
        var rows = Open().View.FindViewById<ListView>(Resource.Id.item_list);
        Assert.Equal("ben@harbour.example", ((TextView)((ViewGroup)rows.GetChildAt(1)).GetChildAt(1)).Text);
        SettingsManager.Instance.UpdateTunerInfo(null);
    }

    // Generation A's tuner list left while it loads (the app sent to the background) loads when it shows again.
    [Fact]
    public void TheTunerListLeftWhileLoadingLoadsWhenItShowsAgain()
    {
        Looper.PrepareMainLooper();
        var list = SettingsList(out var navigation);
        SettingsManager.Instance.UpdateTunerInfo(null);
        list.PerformItemClick(list.GetChildAt(1), 1, 1);
        RunLoop();
        Assert.IsType<TunerSettingsController>(navigation.TopViewController).View.FindViewById<Button>(Resource.Id.choose_tuner_button).PerformClick();
        RunLoop();
        var tuners = Assert.IsType<TunerListController>(navigation.TopViewController).View.FindViewById<ListView>(Resource.Id.item_list);
        navigation.ViewWillDisappear(false);
        navigation.ViewDidDisappear(false);
        RunLoop();
        navigation.ViewWillAppear(false);
        navigation.ViewDidAppear(false);
        RunUntil(() => tuners.ChildCount > 0);
        Assert.NotEqual(0, tuners.ChildCount);
    }

    [Fact]
    public void AnInputCounterStepsOnlyWithinItsLimitsAndASliderShowsItsShareOfTheRange()
    {
        var counter = new BoostEntry { Label = "Count", Ratio = 3, Owner = new ProfileSettings { Kind = (int)ReadMode.Counter, Step = 5, CountMinimum = 0, CountMaximum = 10 } };
        var slider = new BoostEntry { Label = "Level", Ratio = 15, Owner = new ProfileSettings { Kind = (int)ReadMode.Slider, Minimum = 10, Maximum = 30 } };
        var adapter = new SettingsAdapter(new Application(), new[] { counter, slider });

        var row = adapter.GetView(0, null, null);
        row.FindViewById<Button>(Resource.Id.InputAddButton).PerformClick();
        Assert.Equal(8, counter.Ratio);
        // A step past a limit is refused, not clamped.
        row.FindViewById<Button>(Resource.Id.InputAddButton).PerformClick();
        Assert.Equal(8, counter.Ratio);
        row.FindViewById<Button>(Resource.Id.InputSubtractButton).PerformClick();
        row.FindViewById<Button>(Resource.Id.InputSubtractButton).PerformClick();
        Assert.Equal(3, counter.Ratio);
        Assert.Equal("3", row.FindViewById<TextView>(Resource.Id.InputValue).Text);

        Assert.Equal(25, adapter.GetView(1, null, null).FindViewById<SeekBar>(Resource.Id.InputSeekBar).Progress);
    }

    // The inputs' rows recycled as the list scrolls: a row bound to another entry leaves the entry it showed before
    // as it was, and a tap or a drag then sets, and reports once, the entry it shows now.
    [Fact]
    public void ARecycledInputRowChangesOnlyTheEntryItShows()
    {
        var on = new BoostEntry { Label = "On", Ratio = 1, Owner = new ProfileSettings { Kind = (int)ReadMode.Toggle } };
        var off = new BoostEntry { Label = "Off", Ratio = 0, Owner = new ProfileSettings { Kind = (int)ReadMode.Toggle } };
        var low = new BoostEntry { Label = "Low", Ratio = 15, Owner = new ProfileSettings { Kind = (int)ReadMode.Slider, Minimum = 10, Maximum = 30 } };
        var high = new BoostEntry { Label = "High", Ratio = 25, Owner = new ProfileSettings { Kind = (int)ReadMode.Slider, Minimum = 10, Maximum = 30 } };
        var adapter = new SettingsAdapter(new Application(), new[] { on, off, low, high });
        var reported = new System.Collections.Generic.List<BoostEntry>();
        adapter.ValueChanged += (sender, entry) => reported.Add(entry);

        var toggle = adapter.GetView(1, adapter.GetView(0, null, null), null).FindViewById<Switch>(Resource.Id.InputSwitch);
        Assert.False(toggle.Checked);
        toggle.PerformClick();
        var slider = adapter.GetView(3, adapter.GetView(2, null, null), null).FindViewById<SeekBar>(Resource.Id.InputSeekBar);
        Assert.Equal(75, slider.Progress);
        slider.DragTo(0);

        Assert.Equal(new float[] { 1, 1, 15, 10 }, new[] { on.Ratio, off.Ratio, low.Ratio, high.Ratio });
        Assert.Equal(new[] { off, high }, reported);
    }
}
