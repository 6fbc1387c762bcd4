/*
 * Builds and runs a settings list screen. ReloadItems reads the shared SettingsManager settings
 * into an array of list items and binds them to the ListView through a QuickListAdapter.
 * OnItemClick routes a tapped row by comparing its Tag with StringTable strings: it pushes another
 * controller, opens a single-choice dialog, or opens a URL. Dialog choices and switch toggles
 * write the setting and save it at once, and dialog choices also rebuild the list so the shown
 * values refresh. A touch listener times each press so that a long hold on one row can be told
 * apart from a plain tap.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System.Collections.Generic;

class SettingsScreen : HudViewControllerBase
    {
    const string FileProviderAuthority = "com.evbefen.fileprovider";

    /// <summary>
    /// Kept in the same order as the adapter's rows, so a click position indexes it directly.
    /// ReloadItems replaces it wholesale.
    /// </summary>
    QuickListItem[] items;

    /// <summary>
    /// touchStart is MinValue while no press is in progress. touchDuration keeps the length of the
    /// last completed press for OnItemClick to read.
    /// </summary>
    DateTime touchStart = DateTime.MinValue;
    TimeSpan touchDuration;

    /// <summary>
    /// Layout and toolbar resources supplied to the base class.
    /// </summary>
    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    #region Bindings

    [Bind(Resource.Id.item_list)]
    ListView SettingsList
        {
        get { return settingsList; }
        set { settingsList = value; }
        }
    ListView settingsList;

    #endregion

    public override void Init()
        {
        base.Init();

        Title = StringTable.GetString(88052);
        }

    public override void ViewDidLoad()
        {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(SettingsList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        ((View)SettingsList).Touch += OnListTouch;
        ((AdapterView)SettingsList).ItemClick += OnItemClick;

        // Fills the list for the first time. Dialog and tester-mode changes call it again to
        // rebuild every row.
        ReloadItems();
        }

    void ReloadItems()
        {
        DrareTo.Settings settings = SettingsManager.Instance.Settings;
        // A MaxLogFileSize of 0 shows a fixed StringTable text instead of a formatted size. Any
        // other value, such as 10485760, is formatted by SizeFormatter.
        string logSize = settings.MaxLogFileSize != 0 ? SizeFormatter.Format((ulong)settings.MaxLogFileSize) : StringTable.GetString(87742);
        bool testerMode = SettingsManager.Instance.Settings.TesterMode;

        List<QuickListItem> list = new List<QuickListItem>();
        // The last argument is the same StringTable string that OnItemClick compares against Tag,
        // which is how a tap on this row is routed.
        list.Add(new QuickListNameValue(StringTable.GetString(87737), SettingsManager.Instance.Settings.Account.Email ?? StringTable.GetString(87802), StringTable.GetString(87326)));
        list.Add(new QuickListNameValue(StringTable.GetString(87312), SettingsManager.Instance.Settings.Tuner.Name ?? StringTable.GetString(87306), StringTable.GetString(87312)));

        list.Add(new QuickListNameValue(
            StringTable.GetString(88909),
            GetVehicleName(settings.DemoVehicle),
            StringTable.GetString(88896)
        ));

        list.Add(new QuickListText(
            StringTable.GetString(87482),
            StringTable.GetString(87113)
        ));

        list.Add(new QuickListSwitch(
            StringTable.GetString(88948),
            settings.SaveDtcsToArchive,
            OnSaveDtcsChanged,
            null
        ));

        // The GPS switch is added only when the package manager reports the feature named by this
        // string, so row count and positions can differ between devices.
        if (Activity.PackageManager.HasSystemFeature(StringTable.GetString(87203)))
            list.Add(new QuickListSwitch(
                StringTable.GetString(88991),
                settings.GpsCoordinatesInLogFiles,
                OnGpsChanged,
                null
            ));

        list.Add(new QuickListNameValue(
            StringTable.GetString(88962),
            logSize,
            StringTable.GetString(89086)
        ));

        list.Add(new QuickListText(
            StringTable.GetString(89057),
            StringTable.GetString(89057)
        ));

        list.Add(new QuickListText(
            StringTable.GetString(88588),
            StringTable.GetString(88734)
        ));

        // The label and the red or transparent color follow TesterMode, while the tag string is
        // the same in both states, so one branch in OnItemClick handles the row either way.
        list.Add(new QuickListText(
            SettingsManager.Instance.Settings.TesterMode ? StringTable.GetString(88349) : StringTable.GetString(88793),
            StringTable.GetString(88793)) {
                Color = testerMode ? Android.Graphics.Color.Red : Android.Graphics.Color.Transparent
        });

        list.Add(new QuickListText(
            StringTable.GetString(88397),
            StringTable.GetString(88397)));

        list.Add(new QuickListText(
            StringTable.GetString(88467),
            StringTable.GetString(88117)));

        list.Add(new QuickListText(
            StringTable.GetString(88434),
            StringTable.GetString(88418)));

        list.Add(new QuickListNameValue(
            StringTable.GetString(88409),
            AppHost.AppVersion,
            null));

        // items and the adapter are set from the same list, so positions reported by click events
        // line up with this array.
        items = list.ToArray();
        ((AdapterView<IListAdapter>)SettingsList).Adapter = new QuickListAdapter(Activity, items);
        }

    #region QuickList handling

    void OnListTouch(object sender, View.TouchEventArgs e)
        {
        // Down starts timing, Up stores the elapsed time and clears the start, and Cancel only
        // clears the start.
        switch (e.Event.ActionMasked)
            {
            case MotionEventActions.Down:
                touchStart = DateTime.Now;
                break;

            case MotionEventActions.Up:
                touchDuration = DateTime.Now.Subtract(touchStart);
                touchStart = DateTime.MinValue;
                break;

            case MotionEventActions.Cancel:
                touchStart = DateTime.MinValue;
                break;
            }

        // Leaving Handled false lets the ListView process the touch as well, so ItemClick still
        // fires after Up.
        e.Handled = false;
        }

    void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
        // items is indexed by adapter position, and Tag is read as a string. A non-string Tag
        // yields null and matches no branch.
        QuickListItem item = items[e.Position];
        string tag = item.Tag as string;

        if (tag == StringTable.GetString(87326))
            NavigationController.PushViewController(new AccountPage(), true);
        else if (tag == StringTable.GetString(87312))
            NavigationController.PushViewController(new TunerSettingsController(), true);
        else if (tag == StringTable.GetString(88896))
            ShowDemoVehicleDialog();
        else if (tag == StringTable.GetString(89750))
            NavigationController.PushViewController(new QuickListController2(), true);
        else if (tag == StringTable.GetString(89086))
            ShowLogSizeDialog();
        else if (tag == StringTable.GetString(89553))
            NavigationController.PushViewController(new UnitSettingsScreen(), true);
        else if (tag == StringTable.GetString(89547))
            NavigationController.PushViewController(new ResourceUpdateViewController(), true);
        else if (tag == StringTable.GetString(88793))
            {
            // touchDuration was set by the Up event of this same press. A hold over five seconds
            // turns tester mode on. Otherwise the tap opens SettingsPage when tester mode is
            // already on, or SupportController when it is off.
            if (touchDuration.TotalSeconds > 5) EnableTesterMode();
            else if (SettingsManager.Instance.Settings.TesterMode) ShowSettingsPage();
            else ShowSupport();
            }
        else if (tag == StringTable.GetString(89576))
            NavigationController.PushViewController(new ItemListViewController(), true);
        else if (tag == StringTable.GetString(89233))
            OpenUrl(StringTable.GetString(89268));
        else if (tag == StringTable.GetString(89219))
            NavigationController.PushViewController(new AboutScreen(), true);
        }

    #endregion

    #region Dialogs

    void ShowDemoVehicleDialog()
        {
        // names is parallel to OptionLabels, so the dialog's e.Which indexes both. IndexOf gives
        // -1 when the current DemoVehicle is not among the options, and then no option is checked.
        string[] names = SettingsManager.OptionLabels.Select(vehicle => GetVehicleName(vehicle)).ToArray();
        int selectedIndex = Array.IndexOf(
            SettingsManager.OptionLabels,
            SettingsManager.Instance.Settings.DemoVehicle
        );

        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(StringTable.GetString(82725))
            .SetSingleChoiceItems(names, selectedIndex, OnDemoVehicleSelected)
            .SetNegativeButton(StringTable.GetString(82789), (sender, e) => { })
            .Create()
            .Show();
        }

    void OnDemoVehicleSelected(object sender, DialogClickEventArgs e)
        {
        // The chosen option is saved before the list is rebuilt, so the row shows the new vehicle
        // name.
        SettingsManager.Instance.Settings.DemoVehicle = SettingsManager.OptionLabels[e.Which];
        SettingsManager.Instance.Settings.Save();
        // Single-choice items do not close the dialog on their own, hence the explicit Dismiss
        // after saving and reloading.
        ReloadItems();
        ((AlertDialog)sender).Dismiss();
        }

    void ShowLogSizeDialog()
        {
        string[] sizes = { StringTable.GetString(82871), StringTable.GetString(82866),
            StringTable.GetString(82907), StringTable.GetString(82901), StringTable.GetString(82594), StringTable.GetString(82646)
            };

        // Stays -1 when the stored size matches none of the six steps, and then no option is
        // checked.
        int selectedIndex = -1;
        long maxLogFileSize = SettingsManager.Instance.Settings.MaxLogFileSize;

        // Each case is a multiple of 5 MiB: index n matches n * 5 * 1024 * 1024 bytes. This is the
        // inverse of OnLogSizeSelected.
        switch (maxLogFileSize)
            {
            case 0:
                selectedIndex = 0;
                break;
            case 5242880:
                selectedIndex = 1;
                break;
            case 10485760:
                selectedIndex = 2;
                break;
            case 15728640:
                selectedIndex = 3;
                break;
            case 20971520:
                selectedIndex = 4;
                break;
            case 26214400:
                selectedIndex = 5;
                break;
            }

        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
        builder.SetTitle(StringTable.GetString(82207))
            .SetSingleChoiceItems(sizes, selectedIndex, OnLogSizeSelected)
            .SetNegativeButton(StringTable.GetString(82186), (sender, e) => { })
            .Create()
            .Show();
        }

    void OnLogSizeSelected(object sender, DialogClickEventArgs e)
        {
        // The option index times 5 MiB. Which 2 gives 10485760 bytes, and Which 0 gives 0, which
        // ReloadItems shows as the fixed text. The largest index, 5, gives 26214400, which fits in
        // int.
        SettingsManager.Instance.Settings.MaxLogFileSize = 5 * 1024 * 1024 * e.Which;
        SettingsManager.Instance.Settings.Save();
        ReloadItems();
        ((AlertDialog)sender).Dismiss();
        }

    #endregion

    /// <summary>
    /// A null vehicle shows a fixed StringTable text. Otherwise an EcuProvider is created for the
    /// name and its LookupKey is shown.
    /// </summary>
    string GetVehicleName(string vehicle)
        {
        return vehicle == null
            ? StringTable.GetString(82327)
            : EcuProvider.Create(vehicle).LookupKey;
        }

    void EnableTesterMode()
        {
        // Saved before reloading, so the rebuilt tester row picks up the new label and red color.
        SettingsManager.Instance.Settings.TesterMode = true;
        SettingsManager.Instance.Settings.Save();
        ReloadItems();
        }

    void ShowSettingsPage()
        {
        NavigationController.PushViewController(new SettingsPage(), true);
        }

    void ShowSupport()
        {
        NavigationController.PushViewController(new SupportController(), true);
        }

    void OpenUrl(string url)
        {
        // Builds an intent from a StringTable action string and the parsed URL.
        Intent intent = new Intent(StringTable.GetString(82312), Android.Net.Uri.Parse(url));

        try
            {
            StartActivity(intent);
            }
        catch (ActivityNotFoundException)
            {
            // ActivityNotFoundException is raised when no installed app can handle the intent. In
            // that case a message is shown instead of failing.
            ShowMessage(StringTable.GetString(82424));
            }
        }

    /// <summary>
    /// Saved immediately. The list is not rebuilt, since the row's displayed text does not depend
    /// on this value.
    /// </summary>
    void OnSaveDtcsChanged(object sender, bool value)
        {
        SettingsManager.Instance.Settings.SaveDtcsToArchive = value;
        SettingsManager.Instance.Settings.Save();
        }

    /// <summary>
    /// Same pattern as the archive switch. It is reachable only on devices where the GPS row was
    /// added.
    /// </summary>
    void OnGpsChanged(object sender, bool value)
        {
        SettingsManager.Instance.Settings.GpsCoordinatesInLogFiles = value;
        SettingsManager.Instance.Settings.Save();
        }
    }
