/*
 * Lists seven dashboard color settings and lets the user pick a new color for any one of them.
 * Each row shows the custom theme's color string, else the default theme's, parsed with a built-in
 * ColorDefaults color as the second argument. Clicking a row stores its position in selectedIndex
 * and opens a ColorPickerScreen. Each color the picker reports is formatted and written into the
 * matching CustomTheme property. DefaultTheme and CustomTheme must be set before the view loads,
 * since PopulateList reads both.
 */
using System;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using String = System.String;
using Color = Android.Graphics.Color;

internal class ColorSettingsView : HudViewControllerBase
{
    private ListView itemList;
    private DashboardColors defaultTheme;
    private GaugeColors customTheme;
    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    protected ListView ItemList { get => itemList; set => itemList = value; }
    public DashboardColors DefaultTheme { get => defaultTheme; set => defaultTheme = value; }
    public GaugeColors CustomTheme { get => customTheme; set => customTheme = value; }

    /// <summary>
    /// -1 means no row has been clicked yet; OnColorChanged has no case for it, so a change
    /// arriving then alters nothing.
    /// </summary>
    private int selectedIndex = -1;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(123164);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ItemList, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
        PopulateList();
        ItemList.ItemClick += OnItemClick;
    }

    private void PopulateList()
    {
        // Row order here must match the case numbers in both switches below, because the list
        // position is the only link between a row and its theme property. For each row the custom
        // string wins over the default string through ??, and the ColorDefaults value goes to
        // ParseColor as its second argument.
        QuickListItem[] items =
        {
            new QuickListColor(StringTable.GetString(123150), DashboardColors2.ParseColor(CustomTheme.NormalTitleText ?? DefaultTheme.NormalTitleText, ColorDefaults.TitleText), null),
            new QuickListColor(StringTable.GetString(123244), DashboardColors2.ParseColor(CustomTheme.NormalValueText ?? DefaultTheme.NormalValueText, ColorDefaults.ValueText), null),
            new QuickListColor(StringTable.GetString(123354), DashboardColors2.ParseColor(CustomTheme.NormalUnitText ?? DefaultTheme.NormalUnitText, ColorDefaults.UnitText), null),
            new QuickListColor(StringTable.GetString(122932), DashboardColors2.ParseColor(CustomTheme.NormalBarTrack ?? DefaultTheme.NormalBarTrack, ColorDefaults.BarTrack), null),
            new QuickListColor(StringTable.GetString(123001), DashboardColors2.ParseColor(CustomTheme.NormalBarFill ?? DefaultTheme.NormalBarFill, ColorDefaults.BarFill), null),
            new QuickListColor(StringTable.GetString(122979), DashboardColors2.ParseColor(CustomTheme.Alarm ?? DefaultTheme.Alarm, ColorDefaults.Alarm), null),
            new QuickListColor(StringTable.GetString(123053), DashboardColors2.ParseColor(CustomTheme.WarmingUp ?? DefaultTheme.WarmingUp, ColorDefaults.WarmingUp), null)
        };

        // Replacing the adapter rebuilds every row from the current theme values.
        ItemList.Adapter = new QuickListAdapter(Activity, items);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        selectedIndex = e.Position;

        String normalColorStr;
        Color normalColor;

        // SelectedColor for the picker comes from the custom string alone, while InitialColor is
        // the default theme's parsed color or, when that gives null, the built-in default. For
        // example, with no Alarm color in either theme, row 5 gets InitialColor =
        // ColorDefaults.Alarm.
        switch (selectedIndex)
        {
            case 0: normalColorStr = CustomTheme.NormalTitleText; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalTitleText) ?? ColorDefaults.TitleText; break;
            case 1: normalColorStr = CustomTheme.NormalValueText; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalValueText) ?? ColorDefaults.ValueText; break;
            case 2: normalColorStr = CustomTheme.NormalUnitText; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalUnitText) ?? ColorDefaults.UnitText; break;
            case 3: normalColorStr = CustomTheme.NormalBarTrack; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalBarTrack) ?? ColorDefaults.BarTrack; break;
            case 4: normalColorStr = CustomTheme.NormalBarFill; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.NormalBarFill) ?? ColorDefaults.BarFill; break;
            case 5: normalColorStr = CustomTheme.Alarm; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.Alarm) ?? ColorDefaults.Alarm; break;
            case 6: normalColorStr = CustomTheme.WarmingUp; normalColor = DashboardColors2.ParseOptionalColor(DefaultTheme.WarmingUp) ?? ColorDefaults.WarmingUp; break;
            // Any position outside 0 to 6 gets a null string and black.
            default: normalColorStr = null; normalColor = Color.Black; break;
        }

        var dialog = new ColorPickerScreen
        {
            SelectedColor = DashboardColors2.ParseOptionalColor(normalColorStr),
            InitialColor = normalColor
        };

        NavigationController.PushViewController(dialog, true);

        // Each click creates a new picker and subscribes this view to that picker's ColorChanged
        // event.
        dialog.ColorChanged += OnColorChanged;
    }

    private void OnColorChanged(object sender, Color? color)
    {
        // The color is nullable, so the picker can report no color, and whatever
        // FormatOptionalColor returns for it is stored as is.
        var s = DashboardColors2.FormatOptionalColor(color);

        // This depends on selectedIndex still holding the row that opened the picker, since a
        // later click overwrites it.
        switch (selectedIndex)
        {
            case 0: CustomTheme.NormalTitleText = s; break;
            case 1: CustomTheme.NormalValueText = s; break;
            case 2: CustomTheme.NormalUnitText = s; break;
            case 3: CustomTheme.NormalBarTrack = s; break;
            case 4: CustomTheme.NormalBarFill = s; break;
            case 5: CustomTheme.Alarm = s; break;
            case 6: CustomTheme.WarmingUp = s; break;
        }
    }
}
