/*
 * Shows one row per module of the current session with its trouble-code load status, and opens a
 * module's codes when its row is tapped. loadDtcGroups runs once when the screen is pushed, and
 * readDtcNames runs from the refresh menu item. Each one sets IsBackBlocked while it runs,
 * replaces results and rebuilds the list through showList and fillList. The results field stays
 * null until the first load succeeds, and both fillList and RefreshDtcs check for that.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DtcListViewController : HudViewControllerBase
{
    /// <summary>
    /// Row positions match indexes here because fillList builds exactly one row per element in the
    /// same order, which is how itemClick looks up the tapped module.
    /// </summary>
    TroubleCodeService.LoadResult[] results;

    [Bind(Resource.Id.item_list)]
    ListView list { get; set; }

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    protected override int OptionsMenuId => 2131558408;

    /// <summary>
    /// The cast throws if the current session is not a TroubleCodeService.
    /// </summary>
    TroubleCodeService session => (TroubleCodeService)SettingsManager.Instance.CurrentSession;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(111187);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(list, ViewFlags.BACK_COLOUR_LIST | ViewFlags.TEXT_COLOUR_LIST | ViewFlags.Selectable);
        showList();
        list.ItemClick += itemClick;
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // This loads only when the screen is pushed, not when returning from a pushed DtcListView,
        // so coming back keeps the existing results. It also does not start while another load
        // holds IsBackBlocked.
        if (IsMovingToParentViewController && !IsBackBlocked)
        {
            TaskExtensions.Forget(loadDtcGroups());
        }
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        // This item id starts a refresh; any other item goes to the base handler.
        if (item.ItemId == 2131230784)
        {
            RefreshDtcs();

            return true;
        }

        return base.OptionsItemSelected(item);
    }

    void itemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        TroubleCodeService.LoadResult result = results[e.Position];
        TroubleCodeService.LoadStatus status = result.Status;

        // Rows for modules that failed or errored ignore taps.
        if (status != TroubleCodeService.LoadStatus.None && status != TroubleCodeService.LoadStatus.Loaded)
        {
            return;
        }

        DtcListView view = new DtcListView { Module = result };

        NavigationController.PushViewController(view, true);
    }

    void fillList()
    {
        if (results is null)
        {
            return;
        }

        QuickListItem[] items = new QuickListItem[results.Length];

        for (int i = 0; i < results.Length; i++)
        {
            TroubleCodeService.LoadResult result = results[i];

            string name = result.Descriptor.Name;
            string text = "";
            // If the status matches no case below, the row keeps empty text and the tertiary
            // colour.
            Color colour = TertiaryColor;

            switch (result.Status)
            {
                case TroubleCodeService.LoadStatus.None:
                    text = StringTable.GetString(111214);
                    colour = TertiaryColor;
                    break;

                case TroubleCodeService.LoadStatus.Loaded:
                    // For example, 3 codes gives the count-formatted text in the primary colour,
                    // while 0 codes gives the other text in the tertiary colour.
                    int count = result.Dtcs.Length;

                    if (count > 0)
                    {
                        text = string.Format(StringTable.GetString(111265), count);
                        colour = PrimaryColor;
                    }
                    else
                    {
                        text = StringTable.GetString(111320);
                        colour = TertiaryColor;
                    }
                    break;

                case TroubleCodeService.LoadStatus.Failed:
                    text = StringTable.GetString(111312);
                    colour = TertiaryColor;
                    break;

                case TroubleCodeService.LoadStatus.Error:
                    text = StringTable.GetString(110868);
                    colour = PrimaryColor;
                    break;
            }

            items[i] = new QuickListNameValue(name, text, null)
            {
                ValueColor = colour
            };
        }

        list.Adapter = new QuickListAdapter(Activity, items);
    }

    void showList()
    {
        fillList();
    }

    public void RefreshDtcs()
    {
        // A refresh needs a completed first load and no operation already running.
        if (results != null && !IsBackBlocked)
        {
            TaskExtensions.Forget(readDtcNames());
        }
    }

    async Task loadDtcGroups()
    {
        // This is set before the first await so a second load cannot start, and the finally block
        // clears it even after an error or early return.
        IsBackBlocked = true;

        try
        {
            ShowLoading();

            try
            {
                results = await session.LoadAsync();
                showList();

                // The results are archived only when the setting is on and the results contain
                // diagnostics.
                if (SettingsManager.Instance.Settings.SaveDtcsToArchive && TroubleCodeService.AnyDiagnostics(results))
                {
                    saveDtcsLog(results);
                }
            }
            catch (Exception e)
            {
                ShowError(e.Message);
                // Returning here skips HideHud.
                return;
            }

            HideHud();
        }
        finally
        {
            IsBackBlocked = false;
        }
    }

    async Task readDtcNames()
    {
        IsBackBlocked = true;

        try
        {
            ShowLoading();

            try
            {
                // The current results are unloaded before they are read again.
                await session.UnloadAsync(results);
            }
            catch (Exception e)
            {
                // On failure the list is emptied but left non-null, so RefreshDtcs still works
                // later.
                results = new TroubleCodeService.LoadResult[0];
                showList();
                ShowError(e.Message);
                return;
            }

            // The faulted names must be taken from the old results before the reload below
            // replaces them.
            string[] faulted = results
                .Where(result => result.Outcome == TroubleCodeService.UnloadResult.Faulted)
                .Select(result => result.Descriptor.Name)
                .ToArray();

            try
            {
                results = await session.LoadAsync();
                showList();
            }
            catch (Exception e)
            {
                ShowError(e.Message);
                return;
            }

            HideHud();

            if (faulted.Length != 0)
            {
                // Each faulted module name goes on its own line after the prefix text.
                string message = string.Concat(StringTable.GetString(110914), string.Join('\n', faulted));

                ShowAlert(StringTable.GetString(111095), message);
            }
        }
        finally
        {
            IsBackBlocked = false;
        }
    }

    void saveDtcsLog(TroubleCodeService.LoadResult[] results)
    {
        SettingsManager manager = SettingsManager.Instance;

        var settings = LogFiles.BuildSettingsMap(manager.CurrentVehicle, manager.ItemStates, manager.ReadValue, manager.ItemNames, manager.HasDemoVehicle);

        LogFiles.WriteDtcsLog(settings, session, results);
    }
}
