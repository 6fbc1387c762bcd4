/*
 * Shows a tester-mode menu as a list and runs an action for whichever row is tapped.
 * InitialiseList builds the rows into m_items and binds them to the ListView. HandleItemClick
 * looks up the tapped row's Tag by position and sends it to the matching handler. Most handlers
 * act on the shared LoggingPreferencesManager.Instance: they start or end saving, share logs, load
 * a profile, or change settings. The resource-update flag is kept in both Dispatcher and the saved
 * settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using EvbeFen.Android;
using DrareTo;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Tester Mode")]
class TesterModeActivity : PresenterActivity
{
    /// <summary>
    /// When a result comes back with request code 0, the manager is unloaded and disconnected.
    /// </summary>
    const int REQUEST_SETTINGS = 0;

    /// <summary>
    /// Indexed by click position, so its order must match the adapter's rows; it is replaced each
    /// time InitialiseList runs.
    /// </summary>
    private QuickListItem[] m_items;
    private ListView m_listView;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // A redirected launch returns before the layout is set, so m_listView stays null and no
        // list is built.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.activity_list);
        m_listView = FindViewById<ListView>(Resource.Id.listview);
        m_listView.ItemClick += HandleItemClick;

        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
        InitialiseList();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode,
        Intent data)
    {
        if (requestCode == REQUEST_SETTINGS)
        {
            LoggingPreferencesManager.Instance.Unload();
            LoggingPreferencesManager.Instance.Disconnect();
        }
    }

    /// <summary>
    /// Labels depend on the manager's state at call time, so this is called again whenever that
    /// state changes to refresh the rows.
    /// </summary>
    void InitialiseList()
    {
        var manager = LoggingPreferencesManager.Instance;
        var items = new List<QuickListItem>();
        {
            // The switch starts from the current Dispatcher flag, and toggling it calls
            // HandleTesterModeClicked.
            items.Add(new QuickListSwitch(
                "Automatic Resource Updates",
                Dispatcher.UseResourceUpdates,
                HandleTesterModeClicked));

            items.Add(new QuickListSpacer());
            
            items.Add(new QuickListText(manager.IsLoading ? ResourceText.GetString(866769) : ResourceText.GetString(866793), Tag: "settings"));
            // The row is greyed out when IsDirty is false, which is also the case where
            // HandleLogsClick does nothing.
            items.Add(new QuickListText($"Logs {(manager.IsDirty ? "Enabled" : "Disabled")}", Tag: "logs")
            {
                Color = manager.IsDirty ? Color.Transparent : Color.LightGray
            });
            // This tag is a runtime string, not a constant, so HandleItemClick matches it with a
            // when guard instead of a plain case label.
            items.Add(new QuickListText("Remote connection", Tag: ResourceText.GetString(868090)));
            items.Add(new QuickListText("CAN sniffer", Tag: "update"));

            items.Add(new QuickListSpacer());
            
            // Rows whose tags have no case in HandleItemClick, including a null tag, reach the
            // default branch and do nothing.
            items.Add(new QuickListText("Version Info:", Tag: "versin"));
            items.Add(new QuickListText("v1.0.24 (17/01/2020)", Tag: "version"));

            items.Add(new QuickListSpacer());
            
            items.Add(new QuickListText("Disable Tester Mode", Tag: "disable")
            {
                Color = Color.Red
            });
        }

        m_items = items.ToArray();

        QuickListAdapter adapter = new QuickListAdapter(this, m_items);

        m_listView.Adapter = adapter;
    }

    void HandleSettingsClick()
    {
        var manager = LoggingPreferencesManager.Instance;

        // If a save is in progress, this ends it and rebuilds the list so the settings row text
        // changes.
        if (manager.IsLoading)
        {
            manager.EndSave();
            InitialiseList();
            return;
        }

        manager.BeginSave();

        var intent = new Intent(this, typeof(EcuConnectActivity));
        // If EcuConnectActivity is already in the task, the activities above it are cleared and
        // the existing instance receives the intent instead of a new one being created.
        intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
        StartActivity(intent);
    }

    void HandleLogsClick()
    {
        if (LoggingPreferencesManager.Instance.IsDirty)
        {
            var bytes = LoggingPreferencesManager.Instance.CompressData();
            var file = Path.Combine(Dispatcher.CacheDirectory, ResourceText.GetString(868040));

            // Writes to a fixed name in the cache directory, so each share overwrites the previous
            // file.
            File.WriteAllBytes(file, bytes);

            FileShareHelper.ShareFileAtPath(this, ResourceText.GetString(868037), ResourceText.GetString(868012), file);
        }
    }

    void HandleUpdateProfileClicked()
    {
        string[] profiles = LoggingPreferencesManager.Instance.ReadNames();

        // With no profiles an error is shown, with exactly one it loads at once, and otherwise a
        // picker appears.
        if (profiles.Length == 0)
        {
            ShowErrorMessage(ResourceText.GetString(867984));
            return;
        }

        if (profiles.Length == 1)
        {
            // The task is not awaited; UpdateProfileAsync reports its own errors through its catch
            // block.
            TaskExtensions.Forget(UpdateProfileAsync(profiles[0]));
            return;
        }

        string[] names = VehicleSessionBase<Settings>.CountAndSelect(profiles);

        new AlertDialog.Builder(this)
            .SetTitle(ResourceText.GetString(867953))
            .SetItems(names, (s, ev) => TaskExtensions.Forget(UpdateProfileAsync(profiles[ev.Which])))
            .Show();
    }

    async Task UpdateProfileAsync(string profile)
    {
        ShowProgress(null, -1);
        LoggingPreferencesManager.Instance.BeginBatch();

        try
        {
            await LoggingPreferencesManager.Instance.OpenAsync(profile);

            ModuleKind result = await LoggingPreferencesManager.Instance.LoadVehicleAsync();

            // Only the default (zero) ModuleKind counts as success; any other value becomes an
            // exception whose message ends with its integer value.
            if (result != default(ModuleKind))
            {
                throw new System.Exception("EvbeFen Cloud API Error: " + (int)result);
            }

            LoggingPreferencesManager.Instance.LoadResource("Evo_Combo_Map_2_0T_VF57");
            StartActivityOnce(typeof(CanSnifferActivity), 0);
        }
        catch (System.Exception e)
        {
            // Disconnects only when a session exists, so a failure inside OpenAsync still leaves
            // the manager consistent.
            if (LoggingPreferencesManager.Instance.HasSession)
                LoggingPreferencesManager.Instance.Disconnect();
            ShowErrorMessage(e.Message);
        }

        // Runs after both success and a caught failure, so the batch and the progress display are
        // always closed.
        LoggingPreferencesManager.Instance.EndBatch();
        HideProgress();
    }

    void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        string tag = m_items[e.Position].Tag as string;

        // Only "disable" uses break and reaches Finish; every other case returns and keeps the
        // activity open.
        switch (tag)
        {
            case "logs":
                HandleLogsClick();
                return;
            case "settings":
                HandleSettingsClick();
                return;
            case string remote when remote == ResourceText.GetString(868090):
                StartActivityOnce(typeof(RemoteConnectionActivity));
                return;
            case "update":              
                HandleUpdateProfileClicked();
                return;
            case "disable":
                HandleDisableClicked();
                break;
            default: 
                return;
        }

        Finish();
    }

    void HandleTesterModeClicked(object sender, bool e)
    {
        // The new switch value is copied to the settings and saved, so it persists across
        // launches.
        Dispatcher.UseResourceUpdates = e;

        var settings = LoggingPreferencesManager.Instance.Settings;

        settings.UseResourceUpdates = Dispatcher.UseResourceUpdates;
        settings.Save();
    }

    void HandleDisableClicked()
    {
        var settings = LoggingPreferencesManager.Instance.Settings;

        // Leaving tester mode turns resource updates back on and clears TesterMode in one save.
        Dispatcher.UseResourceUpdates = true;
        settings.UseResourceUpdates = Dispatcher.UseResourceUpdates;
        settings.TesterMode = false;
        settings.Save();
    }

    void ShowErrorMessage(string message)
    {
        (new AlertDialog.Builder(this))
            .SetTitle("Tester mode error...")
            .SetMessage(message)
            .Create()
            .Show();
    }
}
