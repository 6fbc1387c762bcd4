/*
 * Shows an editable list of three chart colors and lets the user pick a new color for each one.
 * Every row displays the override value when one is set, otherwise the default setting, with a
 * built-in color passed to ParseColor as the last fallback. Tapping a row records its position and
 * pushes a color picker. When the picker reports a change, the formatted color is written back
 * into the override settings for the row held in selectedPosition. DefaultSettings and
 * OverrideSettings must be set before the view loads, since PopulateList reads both.
 */
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using Android.Widget;
using Color = Android.Graphics.Color;

class ChartColorsPage : HudViewControllerBase
{
    [Bind(Resource.Id.list)] protected ListView ColorList { get; set; }

    public DashboardColors DefaultSettings { get; set; }
    public ChartColors OverrideSettings { get; set; }

    /// <summary>
    /// Index of the row last tapped, -1 until the first tap; the picker callback reads this field
    /// when it fires, so it writes to the most recently tapped row.
    /// </summary>
    int selectedPosition = -1;

    protected override int ToolbarId { get { return Resource.Id.toolbar; } }
    protected override int LayoutId { get { return Resource.Layout.generic_list; } }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(120612);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ColorList,
            ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        PopulateList();
        ColorList.ItemClick += OnItemClick;
    }

    /// <summary>
    /// A null override means the value is not set, so each string falls back to the default
    /// setting, and ParseColor is given the matching ColorDefaults entry as its fallback; for
    /// example, a null axes override takes DefaultSettings.ChartAxes, parsed with
    /// ColorDefaults.ChartAxes behind it.
    /// </summary>
    void PopulateList()
    {
        string normalTitle = OverrideSettings.NormalTitleText;
        if (normalTitle == null)
            normalTitle = DefaultSettings.NormalTitleText;

        var normalTitleColor =
            DashboardColors2.ParseColor(normalTitle,
                ColorDefaults.NormalTitleText);

        string chartAreaBackground = OverrideSettings.ChartAreaBackground;
        if (chartAreaBackground == null)
            chartAreaBackground = DefaultSettings.ChartAreaBackground;

        var chartAreaBackgroundColor =
            DashboardColors2.ParseColor(chartAreaBackground,
                ColorDefaults.ChartAreaBackground);

        string chartAxes = OverrideSettings.ChartAxes;
        if (chartAxes == null)
            chartAxes = DefaultSettings.ChartAxes;

        var chartAxesColor =
            DashboardColors2.ParseColor(chartAxes,
                ColorDefaults.ChartAxes);

        // Row order here fixes the positions 0, 1 and 2 that both switches in OnItemClick rely on,
        // so reordering rows means changing all three places together.
        var items = new QuickListItem[]
        {
            new QuickListColor(StringTable.GetString(120649), normalTitleColor),
            new QuickListColor(StringTable.GetString(120689), chartAreaBackgroundColor),
            new QuickListColor(StringTable.GetString(120731), chartAxesColor),
        };

        ColorList.Adapter = new QuickListAdapter(Activity, items);
    }

    void OnItemClick(object sender,
        Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // remember the picked position
        selectedPosition = e.Position;

        string initialString = null;
        Color initialColor = Color.Black;

        // The picker's initial color comes only from the default setting, not the override, so it
        // offers the color that applies when no override is set; a position outside 0 to 2 leaves
        // a null string and black.
        switch (e.Position)
        {
            case 0:
                initialString = OverrideSettings.NormalTitleText;
                var normalTitleColor = DashboardColors2.ParseOptionalColor(DefaultSettings.NormalTitleText);

                initialColor = normalTitleColor != null ?
                    normalTitleColor.Value : ColorDefaults.NormalTitleText;
                break;

            case 1:
                initialString = OverrideSettings.ChartAreaBackground;
                var chartAreaBackgroundColor = DashboardColors2.ParseOptionalColor(DefaultSettings.ChartAreaBackground);

                initialColor = chartAreaBackgroundColor != null ?
                    chartAreaBackgroundColor.Value : ColorDefaults.ChartAreaBackground;
                break;

            case 2:
                initialString = OverrideSettings.ChartAxes;
                var chartAxesColor = DashboardColors2.ParseOptionalColor(DefaultSettings.ChartAxes);

                initialColor = chartAxesColor != null ?
                    chartAxesColor.Value : ColorDefaults.ChartAxes;
                break;
        }

        // SelectedColor carries the current override parsed as an optional color, while
        // InitialColor carries the default worked out above.
        var vc = new ColorPickerScreen()
        {
            SelectedColor = DashboardColors2.ParseOptionalColor(initialString),
            InitialColor = initialColor,
        };

        vc.ColorChanged += (picker, color) =>
        {
            // The formatted string replaces the override directly; if it is null, PopulateList
            // falls back to the default setting for that row.
            string hexFromColor = DashboardColors2.FormatOptionalColor(color);

            // assign the relevant item to the selection
            switch (selectedPosition)
            {
                case 0:
                    OverrideSettings.NormalTitleText = hexFromColor;
                    break;

                case 1:
                    OverrideSettings.ChartAreaBackground = hexFromColor;
                    break;

                case 2:
                    OverrideSettings.ChartAxes = hexFromColor;
                    break;
            }
        };

        NavigationController.PushViewController(vc, true);
    }
}
