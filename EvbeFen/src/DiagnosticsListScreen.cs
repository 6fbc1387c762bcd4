/*
 * Shows a list of stored-file categories, each row with a count, and opens the matching file list
 * when a row is tapped. ViewDidLoad applies padding, builds the rows and adapter in LoadData, then
 * attaches ClickItem. Each row carries a string-table text as its tag. ClickItem reads that tag
 * back from the shared adapter and compares it with the same texts to pick a FileKind for a
 * LogListController, or a FileListScreen for one row.
 */
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class DiagnosticsListScreen : HudViewControllerBase
{
    #region Somethingfield
    /// <summary>
    /// Created in LoadData and read in ClickItem, so clicks only work once LoadData has run.
    /// </summary>
    private QuickListAdapter adpt;
    private Android.Widget.ListView menu;
    #endregion Somethingfield

    #region Somethingprop
    protected override int LayoutId { get { return Resource.Layout.list_screen; } }
    protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }
    [Bind(Resource.Id.item_list)]
    private Android.Widget.ListView ListView { get { return menu; } set { menu = value; } }
    #endregion Somethingprop

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(95686);
    }

    #region Activity
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
        // The adapter is set before the click handler is attached, so ClickItem always finds adpt
        // assigned.
        LoadData();
        ListView.ItemClick += ClickItem;
    }

    private void LoadData()
    {
        // Every count uses the same one-argument format string, with the number boxed as an
        // object.
        string logs = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.Log));
        string perfs = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.Perf));
        string dtcs = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.Dtcs));
        // This count comes from BlockWriter, not LogFiles, because that row opens FileListScreen
        // instead of a log list.
        string blocks = string.Format(StringTable.GetString(95418), (object)BlockWriter.GetCount());
        string roms = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.Rom));
        string deletes = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.Delete2));
        string romDumps = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.RomDump));
        string profiles = string.Format(StringTable.GetString(95418), (object)LogFiles.CountFiles(FileKind.LogProfile));
        // Every row gets this same color value.
        int color = 16842806;

        // Per row: image id, color, name, formatted count, and a tag string that ClickItem matches
        // to choose the screen.
        QuickListItem[] source = new[] {
            new QuickListImageNameValue(Resource.Id.RedValue, color, StringTable.GetString(95402), logs, (object)StringTable.GetString(95459)),
            new QuickListImageNameValue(Resource.Id.ButtonStart, color, StringTable.GetString(97055), perfs, (object)StringTable.GetString(97024)),
            new QuickListImageNameValue(Resource.Id.RedSeekBar, color, StringTable.GetString(97198), dtcs, (object)StringTable.GetString(97013)),
            new QuickListImageNameValue(Resource.Id.RedLabel, color, StringTable.GetString(97008), blocks, (object)StringTable.GetString(96607)),
            new QuickListImageNameValue(2131165374, color, StringTable.GetString(96339), roms, (object)StringTable.GetString(96327)),
            new QuickListImageNameValue(2131165373, color, StringTable.GetString(96323), deletes, (object)StringTable.GetString(96463)),
            new QuickListImageNameValue(2131165375, color, StringTable.GetString(98064), romDumps, (object)StringTable.GetString(98083)),
            new QuickListImageNameValue(Resource.Id.RemoveImageButton, color, StringTable.GetString(98162), profiles, (object)StringTable.GetString(98198)),
        };

        adpt = new QuickListAdapter((Android.Content.Context)Activity, source);
        ListView.Adapter = adpt;
    }

    private void ClickItem(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // The adapter is indexed by the tapped position, and its Tag is cast to string; a
        // non-string tag would throw here.
        string fab = (string)((Android.Widget.BaseAdapter<QuickListItem>)adpt)[e.Position].Tag;
        // Tags are compared as strings, in this order, and a tag with no match does nothing. For
        // example, tapping position 3 yields the text of 96607 and pushes FileListScreen.
        if (fab == StringTable.GetString(95459))
            OpenLogList(FileKind.Log, StringTable.GetString(97437));
        else if (fab == StringTable.GetString(97024))
            OpenLogList(FileKind.Perf, StringTable.GetString(97418));
        else if (fab == StringTable.GetString(97013))
            OpenLogList(FileKind.Dtcs, StringTable.GetString(97462));
        else if (fab == StringTable.GetString(96607))
            NavigationController.PushViewController(new FileListScreen(), true);
        else if (fab == StringTable.GetString(96327))
            OpenLogList(FileKind.Rom, StringTable.GetString(91025));
        else if (fab == StringTable.GetString(96463))
            OpenLogList(FileKind.Delete2, StringTable.GetString(91113));
        else if (fab == StringTable.GetString(98083))
            OpenLogList(FileKind.RomDump, StringTable.GetString(90676));
        else if (fab == StringTable.GetString(98198))
            OpenLogList(FileKind.LogProfile, StringTable.GetString(90843));
    }

    private void OpenLogList(FileKind kind, string title)
    {
        // The kind and title are set through the initializer before the controller is pushed with
        // true as the second argument.
        LogListController controller = new LogListController() { LogType = kind, Title = title };
        NavigationController.PushViewController(controller, true);
    }
    #endregion Activity
}
