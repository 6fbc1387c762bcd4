/*
 * Shows a header followed by one row for each available ECU of the current vehicle. A tap on an
 * ECU row opens that ECU's item list, and a row tagged with a string runs a chain of readiness
 * checks instead. Init must run before ViewDidLoad, because the rows are built from the ecus array
 * that Init fills. listItems is kept in the adapter's order, so a click position indexes straight
 * into it. The string-action path checks loaded data, a read value, its validity, login and then
 * tuner rights, and stops with a prompt at the first check that fails.
 */
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System.Collections.Generic;
using System.Linq;
using AndroidX.AppCompat.App;
using System;

class ProductListPage : HudViewControllerBase
{
    /// <summary>
    /// Kept in the same order as the adapter's rows; index 0 is the header, so ECU rows start at
    /// position 1.
    /// </summary>
    private QuickListItem[] listItems;
    /// <summary>
    /// Holds only ECUs with IsAvailable set, as a snapshot taken once in Init; UpdateList and the
    /// checks all read this array.
    /// </summary>
    private EcuInfo2[] ecus;
    private ListView listView;

    [Bind(Resource.Id.list)]
    private ListView List
    {
        get { return listView; }
        set { listView = value; }
    }

    protected override int LayoutId { get { return Resource.Layout.Main; } }

    protected override int ToolbarId { get { return Resource.Id.Toolbar; } }

    protected override int OptionsMenuId { get { return Resource.Menu.Main; } }

    private AppState Programmer { get { return (AppState)SettingsManager.Instance.CurrentSession; } }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(104921);

        ecus = SettingsManager.Instance.CurrentVehicle.Ecus.Where(f => f.IsAvailable).ToArray();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(List, ViewFlags.Horizontal | ViewFlags.Bottom | ViewFlags.Selectable);
        // Subscribed before the adapter exists; the handler relies on listItems, which UpdateList
        // fills on the next line.
        List.ItemClick += ListView_ItemClick;

        UpdateList();
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        // Only the changelog item pushes a page here; every item, this one included, still goes on
        // to the base handler, whose result is returned.
        if (item.ItemId == Resource.Id.action_changelog)
        {
            var vc = new WebPageController()
            {
                Title = StringTable.GetString(104943),
                PageUrl = StringTable.GetString(104930)
            };

            NavigationController.PushViewController(vc, true);
        }

        return base.OptionsItemSelected(item);
    }

    private void UpdateList()
    {
        var items = new List<QuickListItem>();
        items.Add(new QuickListHeader(StringTable.GetString(104523)));

        foreach (var map in ecus)
            items.Add(new QuickListText(map.DisplayName, map) { });

        // Stored so the click handler can map an adapter position back to its row's tag.
        listItems = items.ToArray();

        List.Adapter = new QuickListAdapter(Activity, listItems);
    }

    void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The tag decides the route: a string is treated as an action name, and anything else is
        // cast to an ECU.
        var tag = listItems[e.Position].Tag;
        if (tag is string)
        {
            OnClicked((string)tag);
            return;
        }

        var command = (EcuInfo2)tag;
        HandleCommand(command);
    }

    private void OnClicked(string action)
    {
        // The checks run in a fixed order, and the first failure shows its prompt and returns;
        // ItemNames must hold every ECU before AllStandardMapsSupported runs, because that method
        // indexes the dictionary directly.
        if (!AllMapsLoaded())
        {
            PromptLoadSimData();
            return;
        }

        if (SettingsManager.Instance.ReadValue == null)
        {
            PromptLoadEcu();
            return;
        }

        if (!EcuSessionBase.IsValidVin(SettingsManager.Instance.ReadValue))
        {
            PromptUpdate();
            return;
        }

        // Ensure that they are logged in.
        if (SettingsManager.Instance.Settings.Account.AccessToken == null)
        {
            PasscodeFlow.ShowPasscodeChoices(this);
            return;
        }

        // This action skips the tuner checks below and only needs every ECU's tables to be
        // supported.
        if (action == StringTable.GetString(106321))
        {
            if (!AllStandardMapsSupported())
            {
                PromptUpdateTuneMerge();
                return;
            }

            NavigationController.PushViewController(new OptionsController(), true);
            return;
        }

        // Any action other than the three known ones raises an exception rather than being
        // ignored.
        if (action != StringTable.GetString(106367) && action != StringTable.GetString(106351))
            throw new Exception(StringTable.GetString(106451));

        // Must have a tuner selected to enter the tuning business.
        if (SettingsManager.Instance.Settings.Tuner.Id == -1)
        {
            PasscodeFlow.ShowPasscodeAlert(this);
            return;
        }

        // Check if this tuner is allowed to make custom tunes.
        if ((action == StringTable.GetString(106367)) && !SettingsManager.Instance.Settings.Tuner.SellsCustomTunes)
        {
            PromptCustomTunes();
            return;
        }

        NavigationController.PushViewController(new SendVehicleInfoScreen(), true);
    }

    private bool AllMapsLoaded()
    {
        // True when no available ECU is missing from ItemNames; with no ECUs at all the count is
        // 0, so this returns true.
        return (from map in ecus where !SettingsManager.Instance.ItemNames.ContainsKey(map) select 1).Count() == 0;
    }

    private bool AllStandardMapsSupported()
    {
        // All on an empty array returns true, so a vehicle with no available ECUs passes this
        // check.
        return ecus.All(map => PureMapNamesSupported(map));
    }

    private bool PureMapNamesSupported(EcuInfo2 map)
    {
        // The dictionary indexer throws KeyNotFoundException for a missing ECU, so AllMapsLoaded
        // has to pass first.
        var supportedTables = SettingsManager.Instance.ItemNames[map];
        return Programmer.SupportsTable(map, supportedTables);
    }

    private void PromptLoadSimData()
    {
        string details;
        string message = StringTable.GetString(106079);

        details = StringTable.GetString(106058);

        ShowAlert(message, details);
    }

    private void PromptLoadEcu()
    {
        string details;
        string message = StringTable.GetString(106113);

        details = StringTable.GetString(105789);

        ShowAlert(message, details);
    }

    private void PromptUpdate()
    {
        string details;
        string message = StringTable.GetString(99272);

        details = StringTable.GetString(98906);

        ShowAlert(message, details);
    }

    private void PromptCustomTunes()
    {
        var caption = SettingsManager.Instance.Settings.Tuner.Name;
        string message = StringTable.GetString(98991);
        // The tuner name is put directly in front of the fetched text, with no separator added
        // here.
        string details = caption + StringTable.GetString(98977);

        ShowAlert(message, details);
    }

    private void PromptUpdateTuneMerge()
    {
        string title = StringTable.GetString(98752);
        string message = StringTable.GetString(98331);
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

        builder.SetTitle(title)
              .SetMessage(message)
              .SetPositiveButton(StringTable.GetString(98495), (sender, e) => OnClicked(StringTable.GetString(98475)))
              .SetNegativeButton(StringTable.GetString(98482), delegate { });

        builder.Create().Show();
    }

    private void HandleCommand(EcuInfo2 map)
    {
        // The new controller is scoped to the tapped ECU through its display name and target ECU
        // type.
        var vc = new ItemListController2() { Title = map.DisplayName, EcuType = map.TargetEcuType };
        NavigationController.PushViewController(vc, true);
    }
}
