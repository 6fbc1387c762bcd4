/*
 * Shows a two-row list of the enabled and disabled toggle colors, each parsed from its stored
 * string with a default as fallback. Tapping a row records its position and pushes a color picker
 * seeded with that row's stored color and default. When the picker raises ColorChanged, the color
 * is formatted back to a string and written to whichever property the recorded position names. The
 * selectedIndex field is the only link between the click and that later callback.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class ColorSchemeController : HudViewControllerBase
{
    /// <summary>
    /// Minus one means no row was tapped yet; OnColorSelected writes nothing for any value other
    /// than 0 or 1.
    /// </summary>
    private int selectedIndex = -1;

    protected override int LayoutId => Resource.Layout.list_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    protected ListView ColorList { get; set; }

    public DashboardColors Settings { get; set; }

    public ToggleColors Colors { get; set; }

    public override void Init()
    {
        base.Init();
        base.Title = StringTable.GetString(123517);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(ColorList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        ColorList.ItemClick += OnItemClick;
        UpdateItems();
    }

    private void UpdateItems()
    {
        var val = DashboardColors2.ParseColor(Colors.EnabledColor, ColorDefaults.EnabledColor);
        var val2 = DashboardColors2.ParseColor(Colors.DisabledColor, ColorDefaults.DisabledColor);
        // Row order must match the position checks below: row 0 is the enabled color, row 1 the
        // disabled color.
        QuickListItem[] items = new QuickListItem[2]
        {
            new QuickListColor(StringTable.GetString(123522), val, null),
            new QuickListColor(StringTable.GetString(123572), val2, null)
        };
        ColorList.Adapter = new QuickListAdapter(Activity, items);
    }

    private void OnItemClick(object? _, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        selectedIndex = e.Position;
        string color;
        Color backgroundColor;
        if (e.Position == 0)
        {
            color = Colors.EnabledColor;
            backgroundColor = ColorDefaults.EnabledColor;
        }
        else if (e.Position == 1)
        {
            color = Colors.DisabledColor;
            backgroundColor = ColorDefaults.DisabledColor;
        }
        else
        {
            // Any other position gets no stored color and black as the picker's initial color.
            color = null;
            backgroundColor = Color.Black;
        }
        ColorPickerScreen viewController = new()
        {
            SelectedColor = DashboardColors2.ParseOptionalColor(color),
            InitialColor = backgroundColor
        };
        viewController.ColorChanged += OnColorSelected;
        NavigationController.PushViewController(viewController, true);
    }

    private void OnColorSelected(object? _, Color? e)
    {
        string backgroundColor = DashboardColors2.FormatOptionalColor(e);
        // Case 0 breaks out to the EnabledColor assignment after the switch, case 1 writes
        // DisabledColor and returns, and any other index returns without a write.
        switch (selectedIndex)
        {
            default:
                return;
            case 0:
                break;
            case 1:
                Colors.DisabledColor = backgroundColor;
                return;
        }
        Colors.EnabledColor = backgroundColor;
    }
}
