/*
 * Lets the user edit the ten colours of a dashboard theme, shown as a list of named colour rows.
 * Init fetches the application's current theme, which supplies the defaults. ViewDidLoad attaches
 * the row-click handler and builds the list from Theme2. A click records the row position in
 * _selectedIndex and opens a ColorPickerScreen seeded with the stored value and the default. When
 * the picker raises ColorChanged, a local handler writes the picked colour, as a formatted string
 * or null, into the matching Theme2 property.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class ColorSettingsController : HudViewControllerBase
{
    /// <summary>
    /// Position of the last clicked row, set before ShowColorEditor runs. HandleColorSelected reads
    /// this field rather than the index argument, so it writes to whichever row was clicked most
    /// recently at the time the picker raises ColorChanged.
    /// </summary>
    int _selectedIndex;

    /// <summary>
    /// Rows built by LoadTheme, in the same order as the index cases in ShowColorEditor and
    /// HandleColorSelected; this array is what the adapter displays.
    /// </summary>
    QuickListItem[] _items = null!;

    [Bind(Resource.Id.ListView)]
    private ListView ListView { get; set; } = null!;

    /// <summary>
    /// The stored theme being edited, where each colour property holds a string or null. It starts
    /// as null, so it has to be assigned before ViewDidLoad calls LoadTheme.
    /// </summary>
    public DashboardColors Theme2 { get; set; } = null!;

    protected override int LayoutId => Resource.Layout.ThemeScreen;

    protected override int ToolbarId => Resource.Id.Toolbar;

    public override void Init()
    {
        base.Init();

        Title = "";

        // CurrentTheme supplies the default colours used wherever Theme2 has no stored value.
        CurrentTheme = ((ApplicationHost)Activity.Application).CurrentTheme;
    }

    #region View Controller

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        // e.Position is the row index, from 0 to 9 for the ten rows LoadTheme creates; for
        // example, a click on "Alarm" gives 6.
        ListView.ItemClick += (sender, e) =>
        {
            _selectedIndex = e.Position;
            ShowColorEditor(_selectedIndex);
        };

        // Builds the rows from Theme2 once the view exists, after the click handler has been
        // attached.
        LoadTheme();
    }

    #endregion

    /// <summary>
    /// Each row shows the stored theme colour, or the CurrentTheme default when the theme has none. Row
    /// order sets the positions that ShowColorEditor and HandleColorSelected switch on.
    /// </summary>
    void LoadTheme()
    {
        var selectColor = DashboardColors2.ParseColor(Theme2.Background, CurrentTheme.Background);
        var normaltitlecolor = DashboardColors2.ParseColor(Theme2.NormalTitleText, CurrentTheme.NormalTitleText);
        var normalvaluecolor = DashboardColors2.ParseColor(Theme2.NormalValueText, CurrentTheme.NormalValueText);
        var normalunittextcolor = DashboardColors2.ParseColor(Theme2.NormalUnitText, CurrentTheme.NormalUnitText);
        var normalbartrackcolor = DashboardColors2.ParseColor(Theme2.NormalBarTrack, CurrentTheme.NormalBarTrack);
        var normalbarfillcolor = DashboardColors2.ParseColor(Theme2.NormalBarFill, CurrentTheme.NormalBarFill);
        var alarmcolor = DashboardColors2.ParseColor(Theme2.Alarm, CurrentTheme.Alarm);
        var warmingcolor = DashboardColors2.ParseColor(Theme2.WarmingUp, CurrentTheme.WarmingUp);
        var chartareabackgroundcolor = DashboardColors2.ParseColor(Theme2.ChartAreaBackground, CurrentTheme.ChartAreaBackground);
        var chartaxescolor = DashboardColors2.ParseColor(Theme2.ChartAxes, CurrentTheme.ChartAxes);

        _items = new QuickListItem[]
        {
            new QuickListColor("Background", selectColor),
            new QuickListColor("Normal Title Text", normaltitlecolor),
            new QuickListColor("Normal Value Text", normalvaluecolor),
            new QuickListColor("Normal Unit Text", normalunittextcolor),
            new QuickListColor("Normal Bar Track", normalbartrackcolor),
            new QuickListColor("Normal Bar Fill", normalbarfillcolor),
            new QuickListColor("Alarm", alarmcolor),
            new QuickListColor("Warming Up", warmingcolor),
            new QuickListColor("Chart Background", chartareabackgroundcolor),
            new QuickListColor("Chart Axes", chartaxescolor)
        };
        // The adapter is given the same _items array that LoadTheme just filled, so row positions
        // match the array indexes.
        ListView.Adapter = new QuickListAdapter(Activity, _items);
    }

    void ShowColorEditor(int index)
    {
        // These are the values used for an index outside 0 to 9: no stored key, a black default
        // and a removable colour. Such an index still opens a picker, but HandleColorSelected then
        // writes nothing.
        Color defaultColor = Color.Black;
        string? defaultKey = null;
        bool removable = true;
        // Each case pairs one row's stored string with its CurrentTheme default. The order must
        // match the rows in LoadTheme; for example, index 8 is "Chart Background", so it reads
        // ChartAreaBackground.
        switch (index)
        {
            case 0:
                defaultKey = Theme2.Background;
                defaultColor = CurrentTheme.Background;
                // The background row cannot be cleared. The other rows can drop their stored
                // colour and fall back to the CurrentTheme default.
                removable = false;
                break;
            case 1:
                defaultKey = Theme2.NormalTitleText;
                defaultColor = CurrentTheme.NormalTitleText;
                break;
            case 2:
                defaultKey = Theme2.NormalValueText;
                defaultColor = CurrentTheme.NormalValueText;
                break;
            case 3:
                defaultKey = Theme2.NormalUnitText;
                defaultColor = CurrentTheme.NormalUnitText;
                break;
            case 4:
                defaultKey = Theme2.NormalBarTrack;
                defaultColor = CurrentTheme.NormalBarTrack;
                break;
            case 5:
                defaultKey = Theme2.NormalBarFill;
                defaultColor = CurrentTheme.NormalBarFill;
                break;
            case 6:
                defaultKey = Theme2.Alarm;
                defaultColor = CurrentTheme.Alarm;
                break;
            case 7:
                defaultKey = Theme2.WarmingUp;
                defaultColor = CurrentTheme.WarmingUp;
                break;
            case 8:
                defaultKey = Theme2.ChartAreaBackground;
                defaultColor = CurrentTheme.ChartAreaBackground;
                break;
            case 9:
                defaultKey = Theme2.ChartAxes;
                defaultColor = CurrentTheme.ChartAxes;
                break;
        }

        // SelectedColor is the stored theme value, which is null when none is set. InitialColor is
        // the CurrentTheme default the picker starts from.
        var screen = new ColorPickerScreen
        {
            SelectedColor = DashboardColors2.ParseOptionalColor(defaultKey),
            InitialColor = defaultColor,
            Removable = removable
        };

        // The picker is pushed before the handler is attached. Each click creates a new
        // ColorPickerScreen with its own handler.
        NavigationController.PushViewController(screen, true);

        // A local function attached only to the screen created in this call. The newColor argument
        // is not read; the colour is taken from the sender's SelectedColor instead.
        void HandleColorSelected(object? sender, Color? newColor)
        {
            var picker = (ColorPickerScreen)sender!;
            // A cleared picker stores null in the theme. LoadTheme then shows the CurrentTheme default
            // for that entry.
            var hexKey = !picker.SelectedColor.HasValue ? null : DashboardColors2.FormatColor(picker.SelectedColor.Value);

            // Must use the same index-to-property mapping as the switch above. Any other index
            // returns without changing Theme2.
            switch (_selectedIndex)
            {
                case 0:
                    Theme2.Background = hexKey;
                    break;
                case 1:
                    Theme2.NormalTitleText = hexKey;
                    break;
                case 2:
                    Theme2.NormalValueText = hexKey;
                    break;
                case 3:
                    Theme2.NormalUnitText = hexKey;
                    break;
                case 4:
                    Theme2.NormalBarTrack = hexKey;
                    break;
                case 5:
                    Theme2.NormalBarFill = hexKey;
                    break;
                case 6:
                    Theme2.Alarm = hexKey;
                    break;
                case 7:
                    Theme2.WarmingUp = hexKey;
                    break;
                case 8:
                    Theme2.ChartAreaBackground = hexKey;
                    break;
                case 9:
                    Theme2.ChartAxes = hexKey;
                    break;
                default:
                    return;
            }
        }

        // After the screen is pushed, the handler is subscribed, and on each ColorChanged it
        // writes one Theme2 property.
        screen.ColorChanged += HandleColorSelected;
    }
}
