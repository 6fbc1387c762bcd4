using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrareTo;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using Xunit;
using static EcuConnectStartTests;

// Generation B's dashboard, units and measurement screens as the host runs them (those that need no vehicle).
[Collection("Android device")]
public class LoggingScreensTests
{
    // The start: the launcher first (a screen opened first is sent back to it).
    static Application Start()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        app.StartActivity(new Intent(app, typeof(EcuConnectActivity)).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher));
        RunLoop();
        return app;
    }

    static Activity Open(Application app, Type activity)
    {
        app.StartActivity(new Intent(app, activity));
        RunLoop();
        return ActivityThread.Current.Top;
    }

    static void Pick(ListView list, int row)
    {
        list.PerformItemClick(list.GetChildAt(row), row, row);
        RunLoop();
    }

    // The name of each row (its first text).
    static string TextOf(View view) => view is TextView text ? text.Text :
        view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(i => TextOf(group.GetChildAt(i))).FirstOrDefault(t => t != null) : null;

    static System.Collections.Generic.List<string> Rows(ListView list) =>
        Enumerable.Range(0, list.ChildCount).Select(i => TextOf(list.GetChildAt(i))).ToList();

    static void Answer(DialogButtonType button)
    {
        ((Android.App.AlertDialog)ActivityThread.Current.TopDialog).GetButton((int)button).PerformClick();
        RunLoop();
    }

    [Fact]
    public void MyFilesListsADashboardOpensItsDetailsRenamesItAndDeletesItOnlyOnConfirmation()
    {
        var app = Start();
        string name = "Track day " + Guid.NewGuid().ToString("N");
        string dir = DashboardFileStore.CreateDashboard(411, 731, 30, name, XmlDashboardOrientation.Portrait, EcuProfile.GetNames()[0], new LogParam[0]);
        ActivityThread.Current.Top.FindViewById<Button>(Resource.Id.ButtonFiles).PerformClick();
        RunLoop();

        // My files' row 3 is the dashboards; the dashboard's row opens its details, which show its name.
        Pick(ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.mainPage_listView), 3);
        var list = ActivityThread.Current.Top.FindViewById<ListView>(Resource.Id.DashboardSelectScreen_DashboardList);
        Pick(list, Rows(list).IndexOf(name));
        var details = Assert.IsType<DashboardFileDetailsActivity>(ActivityThread.Current.Top);
        Assert.Equal(name, ((EvbeFen.Android.QuickListNameValue)((EvbeFen.Android.QuickListAdapter)details.FindViewById<ListView>(Resource.Id.ListItems).Adapter)[0]).Value);

        // Its name row renames it, and an empty name is saved as typed (the code checks none).
        foreach (string typed in new[] { name + " 2", "" })
        {
            Pick(details.FindViewById<ListView>(Resource.Id.ListItems), 0);
            SettingsTests.First<EditText>(ActivityThread.Current.TopDialog.Window.DecorView).Text = typed;
            Answer(DialogButtonType.Positive);
            Assert.Equal(typed, DashboardFileStore.LoadDashboardFile(dir).Name);
        }

        // Delete asks first: the negative button keeps the folder, the positive one deletes it and the list drops it.
        var delete = ActivityThread.Current.OptionsMenu(details).FindItem(Resource.Id.MenuDeleteFiles);
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Negative);
        Assert.True(Directory.Exists(dir));
        details.OnOptionsItemSelected(delete);
        Answer(DialogButtonType.Positive);
        Assert.False(Directory.Exists(dir));
        var manager = Assert.IsType<DashboardFilesActivity>(ActivityThread.Current.Top);
        Assert.DoesNotContain(name, Rows(manager.FindViewById<ListView>(Resource.Id.DashboardSelectScreen_DashboardList)));
        FinishAll();
    }

    [Fact]
    public void ANewDashboardIsNotMadeWithoutAName()
    {
        var app = Start();
        var create = Open(app, typeof(CreateDashboardActivity));
        var ok = create.FindViewById<Button>(Resource.Id.CreateDashboardOk);
        Assert.False(ok.Enabled);
        create.FindViewById<EditText>(Resource.Id.CreateDashboardName).Text = "Track day";
        Assert.True(ok.Enabled);
        create.FindViewById<EditText>(Resource.Id.CreateDashboardName).Text = "";
        Assert.False(ok.Enabled);
        FinishAll();
    }

    // The dashboard's options (as the live dashboard opens them): Colours opens the colour settings, Gauges the background image.
    [Fact]
    public void DashboardOptionsColoursOpensTheColourSettingsAndGaugesTheBackgroundImage()
    {
        var app = Start();
        string dir = DashboardFileStore.CreateDashboard(411, 731, 30, "Options " + Guid.NewGuid().ToString("N"), XmlDashboardOrientation.Portrait, EcuProfile.GetNames()[0], new LogParam[0]);
        OptionsActivity.Dashboard = DashboardFileStore.LoadDashboardFile(dir);
        OptionsActivity.DashboardFileName = dir;
        var options = Open(app, typeof(OptionsActivity));
        var list = options.FindViewById<ListView>(Resource.Id.optionsListView);
        Pick(list, Rows(list).IndexOf("Colours"));
        Assert.IsType<ColourSettingsActivity>(ActivityThread.Current.Top).OnBackPressed();
        RunLoop();
        Pick(list, Rows(list).IndexOf("Gauges"));
        Assert.IsType<BackgroundImageActivity>(ActivityThread.Current.Top);
        FinishAll();
        DashboardFileStore.DeleteDirectory(dir);
    }

    // The chart editor hands its chart to the channel list (as ChartWidgetConfigActivity does): a channel added and saved joins it.
    [Fact]
    public void AChannelAddedToAChartAndSavedIsKept()
    {
        var app = Start();
        var chart = new XmlDashboardChartInstrument();
        ChannelsActivity.Instrument = chart;
        var channels = Open(app, typeof(ChannelsActivity));
        Assert.Equal(ViewStates.Visible, channels.FindViewById<TextView>(Resource.Id.Message).Visibility);
        channels.OnOptionsItemSelected(ActivityThread.Current.OptionsMenu(channels).FindItem(Resource.Id.action_add_channel));
        RunLoop();
        var channel = Assert.IsType<ChannelActivity>(ActivityThread.Current.Top);
        channel.OnOptionsItemSelected(ActivityThread.Current.OptionsMenu(channel).FindItem(Resource.Id.action_save));
        RunLoop();
        Assert.Same(channels, ActivityThread.Current.Top);
        Assert.Single(chart.Channels);
        Assert.Equal(1, channels.FindViewById<ListView>(Resource.Id.ListView).ChildCount);
        FinishAll();
    }

    // A channel added to a chart and left with back, unsaved, is not kept.
    [Fact]
    public void AChannelAddedToAChartAndLeftUnsavedIsNotKept()
    {
        var app = Start();
        var chart = new XmlDashboardChartInstrument();
        ChannelsActivity.Instrument = chart;
        var channels = Open(app, typeof(ChannelsActivity));
        channels.OnOptionsItemSelected(ActivityThread.Current.OptionsMenu(channels).FindItem(Resource.Id.action_add_channel));
        RunLoop();
        Assert.IsType<ChannelActivity>(ActivityThread.Current.Top).OnBackPressed();
        RunLoop();
        Assert.Same(channels, ActivityThread.Current.Top);
        Assert.Empty(chart.Channels);
        FinishAll();
    }

    // A widget kind picked (its row is tagged with its title) opens that kind's editor on a new widget.
    [Fact]
    public void AWidgetKindPickedOpensItsEditorOnANewWidget()
    {
        var app = Start();
        var colours = new XmlDashboardColors();
        AddWidgetActivity.Colors = colours;
        var add = Open(app, typeof(AddWidgetActivity));
        var kinds = add.FindViewById<ListView>(Resource.Id.instruments_listview);
        Pick(kinds, Rows(kinds).IndexOf("Add mark button"));
        Assert.IsType<MarkButtonWidgetConfigActivity>(ActivityThread.Current.Top);
        Assert.NotNull(MarkButtonWidgetConfigActivity.AddMarkButtonWidget);
        Assert.Same(colours, MarkButtonWidgetConfigActivity.DashboardColors);
        FinishAll();
    }
}
