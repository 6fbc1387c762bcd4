/*
 * Shows the current session's readiness entries as a list with two modes, picked by a two-button
 * toggle. Mode 0 reads each entry's Left state and needs FlagA; mode 1 reads its Right state and
 * needs FlagB. Init hooks the monitor's Changed event and DeInit unhooks it. ViewDidLoad syncs the
 * toggle and draws the first view. Each Changed event or button click stores its input in shared
 * fields (lastChange, mode) and calls UpdateView, which shows the list, a no-data message or a
 * no-monitor message.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using Log = Android.Util.Log;
using EvbeFen.Android.Viewtiful;

internal class QuickListScreen : HudViewControllerBase
{
    /// <summary>
    /// 0 selects Left/FlagA and 1 selects Right/FlagB; it starts at 0. With a monitor present, any
    /// other value makes UpdateView change nothing.
    /// </summary>
    private int mode;
    /// <summary>
    /// Latest Changed payload; it stays null until the first event, so ShowList can show the list
    /// without filling it.
    /// </summary>
    private ReadinessMonitor.ChangedEventArgs lastChange;
    /// <summary>
    /// Backing array for the adapter. It is overwritten in place when the entry count is unchanged,
    /// and replaced along with a new adapter otherwise.
    /// </summary>
    private QuickListItem[] items;
    private Google.Android.Material.Button.MaterialButtonToggleGroup modeToggleGroup;
    private Button leftButton;
    private Button rightButton;
    private ListView itemsList;
    private TextView messageText;

    private ReadinessMonitor monitor;

    protected override int LayoutId
    {
        get { return Resource.Layout.quick_list_screen; }
    }
    protected override int ToolbarId
    {
        get { return Resource.Id.toolbar; }
    }

    [Bind(Resource.Id.mode_toggle_group)]
    private Google.Android.Material.Button.MaterialButtonToggleGroup ModeToggleGroup
    {
        get { return modeToggleGroup; }
        set { modeToggleGroup = value; }
    }

    [Bind(Resource.Id.left_button)]
    private Button LeftButton
    {
        get { return leftButton; }
        set { leftButton = value; }
    }

    [Bind(Resource.Id.right_button)]
    private Button RightButton
    {
        get { return rightButton; }
        set { rightButton = value; }
    }

    [Bind(Resource.Id.items_list)]
    private ListView ItemsList
    {
        get { return itemsList; }
        set { itemsList = value; }
    }

    [Bind(Resource.Id.message_text)]
    private TextView MessageText
    {
        get { return messageText; }
        set { messageText = value; }
    }

    private ReadinessMonitor Monitor
    {
        get { return monitor; }
        set { monitor = value; }
    }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(85390);
        // Kept on only while the screen is initialized; DeInit turns it back off.
        SetKeepScreenOn(true);
        // The current session is cast to ReadinessMonitor, so a session of any other type throws
        // here; a null session leaves Monitor null, and UpdateView then shows the no-monitor
        // message.
        Monitor = (ReadinessMonitor)SettingsManager.Instance.CurrentSession;
        if (Monitor != null)
        {
            Monitor.Changed += OnMonitorChanged;
        }
    }

    public override void DeInit()
    {
        // Removes the handler Init added, so Changed no longer calls UpdateView after DeInit.
        if (Monitor != null)
        {
            Monitor.Changed -= OnMonitorChanged;
        }
        SetKeepScreenOn(false);
        base.DeInit();
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ItemsList, 
        		ViewFlags.Left |
        		ViewFlags.Right |
        		ViewFlags.Selectable);

        // Checks the button that matches mode, so the toggle agrees with what UpdateView draws
        // next.
        if (mode == 0)
        {
            ModeToggleGroup.Check(Resource.Id.left_button);
        }
        else
        {
            ModeToggleGroup.Check(Resource.Id.right_button);
        }

        UpdateView();

        // Attached after the first UpdateView; each handler sets mode and redraws from the stored
        // lastChange.
        LeftButton.Click += OnLeftButtonClick;
        RightButton.Click += OnRightButtonClick;
    }

    private void OnLeftButtonClick(object sender, EventArgs e)
    {
        mode = 0;
        UpdateView();
    }

    private void OnRightButtonClick(object sender, EventArgs e)
    {
        mode = 1;
        UpdateView();
    }

    /// <summary>
    /// Picks one of three views. For example, mode 1 with FlagB false gives ShowNoData, and a null
    /// Monitor gives ShowNoMonitor whatever the mode.
    /// </summary>
    private void UpdateView()
    {
        if (Monitor != null)
        {
            var currentMode = mode;
            if (currentMode == 0)
            {
                if (Monitor.FlagA)
                {
                    ShowList();
                }
                else
                {
                    ShowNoData();
                }
                return;
            }
            if (currentMode == 1)
            {
                if (Monitor.FlagB)
                {
                    ShowList();
                }
                else
                {
                    ShowNoData();
                }
            }
        }
        else
        {
            ShowNoMonitor();
        }
    }

    private void ShowNoMonitor()
    {
        MessageText.Text = StringTable.GetString(85444);
        MessageText.Visibility = ViewStates.Visible;
        // Invisible rather than Gone, so the list keeps its layout space while the message covers
        // the screen.
        ItemsList.Visibility = ViewStates.Invisible;
    }

    private void ShowNoData()
    {
        MessageText.Text = StringTable.GetString(85477);
        MessageText.Visibility = ViewStates.Visible;
        ItemsList.Visibility = ViewStates.Invisible;
    }

    private void ShowList()
    {
        // The list is made visible before the lastChange check, so before any event it shows
        // whatever adapter it already has, possibly none.
        ItemsList.Visibility = ViewStates.Visible;
        MessageText.Visibility = ViewStates.Invisible;

        if (lastChange == null)
        {
            return;
        }

        bool useAlternate = (mode == 1);
        // Rebuilds when there is no array, the count differs or no adapter is set. For example, 5
        // items followed by 6 entries gives a new array and adapter, while 5 followed by 5 takes
        // the in-place path below.
        if (items == null || 
            items.Length != lastChange.Entries.Count ||
            ItemsList.Adapter == null)
        {
            items = 
                lastChange.Entries
                    .Select(entry => BuildItem(entry, useAlternate))
                    .ToArray();
            ItemsList.Adapter = new QuickListAdapter(Activity, items);
            return;
        }

        // Rebuilds each item at the same index from the entry of that index, then tells the
        // existing adapter to redraw.
        for (int index = 0; index < items.Length; ++index)
            items[index] = BuildItem(lastChange.Entries[index], useAlternate);
        ((QuickListAdapter)ItemsList.Adapter).NotifyDataSetChanged();
    }

    private QuickListItem BuildItem(ReadinessMonitor.EntryInfo entry, bool useAlternate)
    {
        // The toggle decides which column of the entry is shown.
        var newValue = (useAlternate ? entry.Right : entry.Left);
        string strImg = "";
        int imageId = -1;
        // A state outside the three cases keeps the empty label and image id -1.
        switch(newValue)
        {
            case ReadinessMonitor.ItemState.Unset:
                strImg = StringTable.GetString(85128);
                imageId = Resource.Drawable.status_unset;
                break;
            case ReadinessMonitor.ItemState.On:
                strImg = StringTable.GetString(111378);
                imageId = Resource.Drawable.status_on;
                break;
            case ReadinessMonitor.ItemState.Off:
                strImg = StringTable.GetString(111110);
                imageId = Resource.Drawable.status_off;
                break;
        }

        // Unset entries are drawn in the secondary text color and all others in the primary; name
        // and value share that one resolved color.
        var colorAttr = (newValue == ReadinessMonitor.ItemState.Unset
            ? Android.Resource.Attribute.TextColorSecondary
            : Android.Resource.Attribute.TextColorPrimary);

        var color = ThemeResolver.ResolveColor(Activity.Theme, colorAttr);
        var item = new QuickListImageNameValue(imageId, colorAttr, entry.Name, strImg, null)
        {
            NameColor = color,
            ValueColor = color
        };
        return item;
    }

    private void OnMonitorChanged(object sender, ReadinessMonitor.ChangedEventArgs e)
    {
        // Keeps the payload so that later mode switches can redraw without waiting for another
        // event.
        lastChange = e;
        UpdateView();
    }

    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int ResolveCodeValue(int code)
    {
        // Only code 111 has a value here; every other code, including negatives and zero, falls
        // through to -1.
        switch (code)
        {
            case 111: return -25;
            default: return -1;
        }
    }
}
