/*
 * Shows the start, stop and disabled colours of Palette as three list rows, each parsed from its
 * stored string with a fallback default. Tapping a row records its index and pushes a
 * ColorPickerScreen. When the picker reports a change, the formatted colour is written back to the
 * matching Palette property and the list is rebuilt. lastClickedIndex is the state that links the
 * click to that later callback. Palette must be set before ViewDidLoad, since ReloadList reads it.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class ColorListViewController : HudViewControllerBase
{
    #region Overrides

    protected override int LayoutId
    {
        get
        {
            return Resource.Layout.list_screen;
        }
    }

    protected override int ToolbarId
    {
        get
        {
            return Resource.Id.screen_toolbar;
        }
    }


    #endregion

    /// <summary>
    /// List view
    /// </summary>
    [Bind(Resource.Id.item_list)]
    protected ListView ColorListView { get; set; }

    public DashboardColors Preferences { get; set; }

    public GradientColors Palette { get; set; }


    /// <summary>
    /// Remembers the last clicked index
    /// </summary>
    private int lastClickedIndex = -1;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(131041);
    }

    #region Overrides

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Styling of the list
        InsetsExtensions.SetInsetsPadding(ColorListView, ViewFlags.CrossFade | ViewFlags.Opaque | ViewFlags.Selectable);

        ReloadList();

        // Hook up row presses
        ((AdapterView)ColorListView).ItemClick += OnItemClick;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Builds a fresh adapter on every call, so after an edit the rows show the new values. Row
    /// order here (start, stop, disabled) must match the cases in OnItemClick and OnColorChanged.
    /// </summary>
    private void ReloadList()
    {
        // Get the current colours
        var start = DashboardColors2.ParseColor(Palette.StartColor, ColorDefaults.StartColor);
        var stop = DashboardColors2.ParseColor(Palette.StopColor, ColorDefaults.StopColor);
        var disabled = DashboardColors2.ParseColor(Palette.DisabledColor, ColorDefaults.DisabledColor);

        // Update the list
        var items = new[]
        {
            new QuickListColor(StringTable.GetString(130717), start, null),
            new QuickListColor(StringTable.GetString(130783), stop, null),
            new QuickListColor(StringTable.GetString(130309), disabled, null),
        };

        // Setup adapter
        ColorListView.Adapter = new QuickListAdapter(Activity, items);
    }

    #endregion

    #region List view events

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        lastClickedIndex = e.Position;

        string color = null;
        // For any position other than 0 to 2, color stays null and the picker's initial colour is
        // black.
        Color def = Color.Black;

        switch (lastClickedIndex)
        {
            case 0:
                color = Palette.StartColor;
                def = ColorDefaults.StartColor;
                break;
            case 1:
                color = Palette.StopColor;
                def = ColorDefaults.StopColor;
                break;
            case 2:
                color = Palette.DisabledColor;
                def = ColorDefaults.DisabledColor;
                break;
        }

        // Push the colour picker
        var viewController = new ColorPickerScreen
        {
            SelectedColor = DashboardColors2.ParseOptionalColor(color),
            InitialColor = def
        };
        // The handler reads lastClickedIndex when the picker fires, not when it is pushed. A later
        // row tap changes which Palette property gets the result.
        viewController.ColorChanged += OnColorChanged;
        NavigationController.PushViewController(viewController, true);
    }

    private void OnColorChanged(object sender, Color? e)
    {
        // e is nullable, so a cleared colour is also formatted and stored.
        var colorString = DashboardColors2.FormatOptionalColor(e);
        switch (lastClickedIndex)
        {
            case 0:
                Palette.StartColor = colorString;
                break;
            case 1:
                Palette.StopColor = colorString;
                break;
            case 2:
                Palette.DisabledColor = colorString;
                break;
        }

        // Rebuilds the rows so the edited colour shows when the user returns from the picker.
        ReloadList();
    }

    #endregion
}
