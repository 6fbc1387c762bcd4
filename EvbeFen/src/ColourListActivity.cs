/*
 * Shows a list of seven gauge colour slots, each drawn in the gauge's own colour or else the
 * dashboard colour or a theme default, and lets the user pick a slot to edit. The caller hands
 * over both colour sets through the static DashboardColors and GaugeColors properties, which must
 * be set before this activity starts and are cleared when it finishes. A tap stores the list
 * position in selectedIndex and opens ColourPickerActivity. The returned string is written to the
 * matching GaugeColors property and the list is rebuilt. The list order and both switch statements
 * all use the same positions, 0 to 6.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using ListView = Android.Widget.ListView;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Colours")]
class ColourListActivity : PresenterActivity
{
    /// <summary>
    /// Keys for the two extras put on the picker intent in ItemClickHandler.
    /// </summary>
    private static readonly string IntentInstrumentName = ResourceText.GetString(855604);
    private static readonly string IntentValue = ResourceText.GetString(855609);

    /// <summary>
    /// Bundle key under which selectedIndex survives recreation, so a picker result that arrives
    /// after the activity is rebuilt still lands on the tapped slot.
    /// </summary>
    private const string TagIndex                    = "ActivityColours:Index";

    private ListView listView;
    private QuickListAdapter adapter;

    /// <summary>
    /// Position of the last tapped row, 0 to 6, or -1 before any tap; OnActivityResult uses it to
    /// choose the property to write.
    /// </summary>
    private int selectedIndex;

    /// <summary>
    /// Shared with the launching code rather than passed by intent; must be non-null before
    /// OnCreate calls ReloadList.
    /// </summary>
    public static XmlDashboardColors DashboardColors { get; set; }

    /// <summary>
    /// The gauge's own colours; a null property means that slot inherits the dashboard colour.
    /// Edits made here are assigned directly on this object.
    /// </summary>
    public static XmlDashboardGaugeInstrumentColors GaugeColors { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When the base class reports a redirected launch, nothing below runs, so no layout or
        // list is set up.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.activity_colours);

        var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        SetActionBar(toolbar);

        // A fresh start has no selection; otherwise the position saved by OnSaveInstanceState is
        // restored.
        if (IsFreshStart)
        {
            selectedIndex = -1;
        }
        else
        {
            selectedIndex = savedInstanceState.GetInt(TagIndex);
        }

        listView = FindViewById<ListView>(Resource.Id.dash_colours_list);

        ReloadList();

        listView.ItemClick += ItemClickHandler;

        // The result is set once here, so the launching screen gets Ok when this one finishes
        // without any later call.
        SetResult(Result.Ok);
    }

    protected override void OnDestroy()
    {
        // The shared colour sets are cleared only when the activity is really going away; a
        // destroy for a configuration change keeps them so the recreated instance can still call
        // ReloadList.
        if (IsFinishing)
        {
            DashboardColors = null;
            GaugeColors = null;
        }
        base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);

        outState.PutInt(TagIndex, selectedIndex);
    }

    /// <summary>
    /// Applies the picker's returned string to the GaugeColors property for the slot in
    /// selectedIndex.
    /// </summary>
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        var value = data.GetStringExtra(ResourceText.GetString(856058));
        var index = selectedIndex;

        // Positions outside 0 to 6, including -1, match no case and leave GaugeColors unchanged. A
        // null value clears the gauge's own colour, so ReloadList then shows the dashboard colour
        // for that slot.
        switch (index)
        {
            case 0: GaugeColors.NormalTitleText = value; break;
            case 1: GaugeColors.NormalValueText = value; break;
            case 2: GaugeColors.NormalUnitText = value; break;
            case 3: GaugeColors.NormalBarTrack = value; break;
            case 4: GaugeColors.NormalBarFill = value; break;
            case 5: GaugeColors.Alarm = value; break;
            case 6: GaugeColors.WarmingUp = value; break;
        }

        // Rebuilds the whole list so the edited slot is redrawn with its new colour.
        ReloadList();
    }

    /// <summary>
    /// Resolves each slot in three steps: the gauge's colour, then the dashboard colour, then the
    /// theme default handed to ParseColor. For example, with GaugeColors.Alarm null and
    /// DashboardColors.Alarm set, the alarm row shows the dashboard alarm colour.
    /// </summary>
    private void ReloadList()
    {
        // Fall back to the dashboard colours
        var normalTitleText = GaugeColors.NormalTitleText ?? DashboardColors.NormalTitleText;
        var normalValueText = GaugeColors.NormalValueText ?? DashboardColors.NormalValueText;
        var normalUnitText  = GaugeColors.NormalUnitText  ?? DashboardColors.NormalUnitText;
        var normalBarTrack  = GaugeColors.NormalBarTrack  ?? DashboardColors.NormalBarTrack;
        var normalBarFill   = GaugeColors.NormalBarFill   ?? DashboardColors.NormalBarFill;
        var alarm           = GaugeColors.Alarm           ?? DashboardColors.Alarm;
        var warming         = GaugeColors.WarmingUp       ?? DashboardColors.WarmingUp;

        // Each resolved string, possibly null, is parsed together with the theme default colour
        // for the same slot.
        var titleColor    = HexColorConverter.ParseColor(normalTitleText, ThemeColors.DefaultTitleColour);
        var valueColor    = HexColorConverter.ParseColor(normalValueText, ThemeColors.DefaultValueColour);
        var unitColor     = HexColorConverter.ParseColor(normalUnitText, ThemeColors.DefaultUnitColour);
        var barTrackColor = HexColorConverter.ParseColor(normalBarTrack, ThemeColors.DefaultBarTrackColour);
        var barFillColor  = HexColorConverter.ParseColor(normalBarFill, ThemeColors.DefaultBarFillColour);
        var alarmColor    = HexColorConverter.ParseColor(alarm, ThemeColors.DefaultAlarmColour);
        var warmingColor  = HexColorConverter.ParseColor(warming, ThemeColors.DefaultWarmingUpColour);

        // Row order here defines the positions that OnActivityResult and ItemClickHandler switch
        // on, so reordering rows requires changing both switches to match. The third constructor
        // argument is null for every row.
        var data = new QuickListItem[] {
            new QuickListColor(GetString(Resource.String.instr_NormalTitleText),     titleColor,    null),
            new QuickListColor(GetString(Resource.String.instr_NormalValueText),     valueColor,    null),
            new QuickListColor(GetString(Resource.String.instr_NormalUnitText),      unitColor,     null),
            new QuickListColor(GetString(Resource.String.instr_NormalBarTrack),      barTrackColor, null),
            new QuickListColor(GetString(Resource.String.instr_NormalBarFill),       barFillColor,  null),
            new QuickListColor(GetString(Resource.String.instr_Alarm),               alarmColor,    null),
            new QuickListColor(GetString(Resource.String.instr_WarmingUp),           warmingColor,  null),
        };

        // A new adapter is built on each reload instead of updating the old one's data.
        adapter = new QuickListAdapter(this, data);

        listView.Adapter = adapter;
    }

    /// <summary>
    /// Builds the two picker extras for the tapped slot. The first is the gauge's own value, which
    /// may be null. The second is the dashboard colour or, when that is null, the theme default
    /// converted to a string.
    /// </summary>
    void ItemClickHandler(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // Tag to remember the selection
        selectedIndex = e.Position;

        string name;
        string value;

        switch (selectedIndex)
        {
            // Any position outside 0 to 6 sends null for both extras.
            default:
                name = null;
                value = null;
                break;

            // Every case follows this pattern, so the second extra never holds the gauge's own
            // colour, only the dashboard or theme colour.
            case 0:
                {
                    name = GaugeColors.NormalTitleText;
                    var normalTitleText = DashboardColors.NormalTitleText;
                    if (normalTitleText == null)
                    {
                        normalTitleText = HexColorConverter.ColorToString(ThemeColors.DefaultTitleColour);
                    }

                    value = normalTitleText;
                    break;
                }
            case 1:
                {
                    name = GaugeColors.NormalValueText;
                    var normalValueText = DashboardColors.NormalValueText;
                    if (normalValueText == null)
                    {
                        normalValueText = HexColorConverter.ColorToString(ThemeColors.DefaultValueColour);
                    }
                    value = normalValueText;
                    break;
                }
            case 2:
                {
                    name = GaugeColors.NormalUnitText;
                    var normalUnitText = DashboardColors.NormalUnitText;
                    if (normalUnitText == null)
                    {
                        normalUnitText = HexColorConverter.ColorToString(ThemeColors.DefaultUnitColour);
                    }
                    value = normalUnitText;
                    break;
                }
            case 3:
                {
                    name = GaugeColors.NormalBarTrack;
                    var normalBarTrack = DashboardColors.NormalBarTrack;
                    if (normalBarTrack == null)
                    {
                        normalBarTrack = HexColorConverter.ColorToString(ThemeColors.DefaultBarTrackColour);
                    }
                    value = normalBarTrack;
                    break;
                }
            case 4:
                {
                    name = GaugeColors.NormalBarFill;
                    var normalBarFill = DashboardColors.NormalBarFill;
                    if (normalBarFill == null)
                    {
                        normalBarFill = HexColorConverter.ColorToString(ThemeColors.DefaultBarFillColour);
                    }
                    value = normalBarFill;
                    break;
                }
            case 5:
                {
                    name = GaugeColors.Alarm;
                    var alarm = DashboardColors.Alarm;
                    if (alarm == null)
                    {
                        alarm = HexColorConverter.ColorToString(ThemeColors.DefaultAlarmColour);
                    }
                    value = alarm;
                    break;
                }
            case 6:
                {
                    name = GaugeColors.WarmingUp;
                    var warming = DashboardColors.WarmingUp;
                    if (warming == null)
                    {
                        warming = HexColorConverter.ColorToString(ThemeColors.DefaultWarmingUpColour);
                    }
                    value = warming;
                    break;
                }
        }

        var intent = new Intent(this, typeof(ColourPickerActivity));

        intent.PutExtra(IntentInstrumentName, name);
        intent.PutExtra(IntentValue, value);

        // Request code 0 is the only one used here, and OnActivityResult does not look at the
        // request code.
        StartActivityOnce(intent, 0);
    }
}
