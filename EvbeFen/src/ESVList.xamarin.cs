/*
 * Edits one chart channel through two rows, the selected parameter's name and its color, each
 * opening a picker that writes straight into Parameter. Rows are identified by string tags from
 * the string table, and the click handler looks up the tapped row's tag in listItems. Choosing a
 * parameter rebuilds the list. The save menu action only raises SaveRequested, leaving the storing
 * of the channel to its subscribers.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class ParameterListPage : HudViewControllerBase
{
    [Bind(Resource.Id.list)] ListView ItemList { get; set; }

    public ChartInstrumentChannel Parameter { get; set; }
    /// <summary>
    /// Kept alongside the adapter so OnItemClick can map a tapped position back to its row and tag;
    /// replaced on every PopulateList call.
    /// </summary>
    EvbeFen.Android.QuickListItem[] listItems = null;

    public event EventHandler SaveRequested;

    protected override int ToolbarId { get { return Resource.Id.toolbar; } }
    protected override int LayoutId { get { return Resource.Layout.generic_list; } }
    protected override int OptionsMenuId { get { return Resource.Menu.save_and_close; } }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(120709);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ItemList,
            ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        ItemList.ItemClick += OnItemClick;

        PopulateList();
    }

    void PopulateList()
    {
        // A missing ParamRef and a null Name both fall back to the placeholder string 120819.
        string title = Parameter.ParamRef?.Name;
        if (title == null)
            title = StringTable.GetString(120819);

        string color = Parameter.Color;

        var color_backgr = DashboardColors2.ParseColor(
            color, ColorDefaults.ChartChannel);

        var items = new List<EvbeFen.Android.QuickListItem>();

        items.Add(new QuickListNameValue(StringTable.GetString(119837), title,
            tag: StringTable.GetString(119837)));

        // The color row's tag differs from its label, while the name row reuses its label as its
        // tag; OnItemClick matches on these tags.
        items.Add(new QuickListColor(StringTable.GetString(119827), color_backgr,
            tag: StringTable.GetString(119880)));

        listItems = items.ToArray();

        ItemList.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, listItems);
    }

    private void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        var tag = (string)listItems[e.Position].Tag;

        if (tag == StringTable.GetString(119837))
        {
            // Only analog parameters are offered, with the current ParamRef preselected.
            var vc = new ParamPickerFragment()
                    {
                        Filter = ParamPickerFragment.ParamFilter.Analog,
                        SelectedParam = Parameter.ParamRef,
                    };

            // Reads vc.SelectedParam rather than the event argument, then rebuilds the rows so the
            // new name appears.
            vc.ParamSelected += (sdr, param) =>
            {
                Parameter.ParamRef = vc.SelectedParam;
                PopulateList();
            };

            NavigationController.PushViewController(vc, true);

            return;
        }

        // Any tag other than the two known ones is ignored.
        if (tag != StringTable.GetString(119880))
            return;

        var picker = new ColorPickerScreen() 
        { 
            SelectedColor = DashboardColors2.ParseOptionalColor(Parameter.Color),
            InitialColor = ColorDefaults.ChartChannel
        };

        picker.ColorChanged += (sdr, color) =>
        {
            Parameter.Color =
                DashboardColors2.FormatOptionalColor(color);
        };

        NavigationController.PushViewController(picker, true);
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.action_done)
        {
            // The handler is copied to a local first so a subscriber leaving between the null
            // check and the call cannot cause a null invocation; the event arguments are passed as
            // null, and returning true marks the menu item as handled.
            var handler = SaveRequested;
            if (handler != null)
                handler(this, null);
            return true;
        }

        return base.OptionsItemSelected(item);
    }
}
