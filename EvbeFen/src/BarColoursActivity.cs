/*
 * Lets the user edit seven colour settings of a bar instrument. Each setting shows as a list row
 * whose colour is the instrument's own value, otherwise the dashboard value, otherwise a theme
 * default. The caller fills the static DashboardColors and BarInstrumentColors before launch.
 * Tapping a row records its index and opens ColourPickerActivity. When the picker returns,
 * OnActivityResult writes the chosen colour string into the matching BarInstrumentColors property
 * and rebuilds the list.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;

[Activity(Label = "Colours")]
class BarColoursActivity : PresenterActivity
{
    ListView listView;
    QuickListAdapter quickListAdapter;
    /// <summary>
    /// Position of the last tapped row, or -1 before any tap. It is saved in the state bundle so
    /// that a picker result arriving after the activity is recreated still updates the right
    /// property.
    /// </summary>
    int selectedItemIndex;
    ListView ListView { get => listView; set => listView = value; }
    /// <summary>
    /// These are static so that both colour sets outlive recreation of the activity. Both must be
    /// non-null before InitialiseAdapter runs in OnCreate, because their properties are read
    /// without checks.
    /// </summary>
    public static XmlDashboardColors DashboardColors { get; set; }
    public static XmlDashboardBarInstrumentColors BarInstrumentColors { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When the base class reports a redirected launch, no layout, list or handler is set up.
        if (IsLaunchRedirected)
            return;
        SetContentView(Resource.Layout.ColoursActivity);
        Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar_main);
        SetActionBar(toolbar);
        // When the start is not fresh, savedInstanceState is expected to hold the index saved by
        // OnSaveInstanceState.
        if (IsFreshStart)
            selectedItemIndex = -1;
        else
            selectedItemIndex = savedInstanceState.GetInt("selectedItemIndex");
        ListView = FindViewById<ListView>(Resource.Id.list_view);
        InitialiseAdapter();
        ListView.ItemClick += ListView_ItemClick;
        // The result is set to Ok at creation, so leaving the screen reports Ok whether or not any
        // colour was changed.
        SetResult(Result.Ok);
    }

    protected override void OnDestroy()
    {
        // IsFinishing is false when the activity is destroyed only to be recreated, so the statics
        // are kept for the new instance and cleared only on a real finish.
        if (IsFinishing)
        {
            DashboardColors = null;
            BarInstrumentColors = null;
        }
        base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);
        outState.PutInt("selectedItemIndex", selectedItemIndex);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        // If this extra is absent, colourname is null. Writing null clears the instrument's own
        // value, and the row then falls back to the dashboard colour.
        string colourname = data.GetStringExtra(ResourceText.GetString(856058));
        int parameterNumber = -1;
        // A value of -1 matches no case below, so nothing is written. Indices 0 to 6 follow the
        // row order built in InitialiseAdapter.
        if (selectedItemIndex >= 0)
            parameterNumber = selectedItemIndex;
        switch (parameterNumber)
        {
            case 0:
                BarInstrumentColors.NormalTitleText = colourname;
                break;
            case 1:
                BarInstrumentColors.NormalValueText = colourname;
                break;
            case 2:
                BarInstrumentColors.NormalUnitText = colourname;
                break;
            case 3:
                BarInstrumentColors.NormalBarTrack = colourname;
                break;
            case 4:
                BarInstrumentColors.NormalBarFill = colourname;
                break;
            case 5:
                BarInstrumentColors.Alarm = colourname;
                break;
            case 6:
                BarInstrumentColors.WarmingUp = colourname;
                break;
        }

        // The adapter is rebuilt from scratch so the changed row shows its new colour.
        InitialiseAdapter();
    }

    void InitialiseAdapter()
    {
        // Each colour falls back in turn. For example, a null instrument NormalTitleText with a
        // dashboard value set uses the dashboard string, and the theme default goes to the
        // converter as its fallback colour.
        string normaltitletext = BarInstrumentColors.NormalTitleText == null ? DashboardColors.NormalTitleText : BarInstrumentColors.NormalTitleText;
        Color normaltitlecolor = HexColorConverter.ColorStringToColor(normaltitletext, ThemeColors.DefaultTitleColour);
        string normalvaluetext = BarInstrumentColors.NormalValueText == null ? DashboardColors.NormalValueText : BarInstrumentColors.NormalValueText;
        Color normalvaluecolor = HexColorConverter.ColorStringToColor(normalvaluetext, ThemeColors.DefaultValueColour);
        string normalunittext = BarInstrumentColors.NormalUnitText == null ? DashboardColors.NormalUnitText : BarInstrumentColors.NormalUnitText;
        Color normalunitcolor = HexColorConverter.ColorStringToColor(normalunittext, ThemeColors.DefaultUnitColour);
        Color normalbartrackcolor = HexColorConverter.ColorStringToColor(BarInstrumentColors.NormalBarTrack == null ? DashboardColors.NormalBarTrack : BarInstrumentColors.NormalBarTrack, ThemeColors.DefaultBarTrackColour);
        Color normalbarfillcolor = HexColorConverter.ColorStringToColor(BarInstrumentColors.NormalBarFill == null ? DashboardColors.NormalBarFill : BarInstrumentColors.NormalBarFill, ThemeColors.DefaultBarFillColour);
        Color alarmcolor = HexColorConverter.ColorStringToColor(BarInstrumentColors.Alarm == null ? DashboardColors.Alarm : BarInstrumentColors.Alarm, ThemeColors.DefaultAlarmColour);
        Color warmingupcolor = HexColorConverter.ColorStringToColor(BarInstrumentColors.WarmingUp == null ? DashboardColors.WarmingUp : BarInstrumentColors.WarmingUp, ThemeColors.DefaultWarmingUpColour);
        // The order of these items sets the row positions that both switch statements rely on.
        // Reordering or adding a row means changing both switches to match.
        QuickListItem[] quickListItems = new QuickListItem[] { new QuickListColor("NormalTitleText", normaltitlecolor, null),
                                                               new QuickListColor("NormalValueText", normalvaluecolor, null),
                                                               new QuickListColor("NormalUnitText", normalunitcolor, null),
                                                               new QuickListColor("NormalBarTrack", normalbartrackcolor, null),
                                                               new QuickListColor("NormalBarFill", normalbarfillcolor, null),
                                                               new QuickListColor("Alarm", alarmcolor, null),
                                                               new QuickListColor("WarmingUp", warmingupcolor, null) };

        quickListAdapter = new QuickListAdapter(this, quickListItems);
        ListView.Adapter = quickListAdapter;
    }

    void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The position is stored before the picker starts so that OnActivityResult knows which
        // property to update, since it does not check the request code.
        selectedItemIndex = e.Position;
        Intent myIntent = new Intent(this, typeof(ColourPickerActivity));
        string parameter = null;
        string currentcolourname = null;
        switch (selectedItemIndex)
        {
            case 0:
                parameter = BarInstrumentColors.NormalTitleText;
                // currentcolourname is always the dashboard value, or the theme default turned
                // back into a string, and never the instrument's own value. parameter carries the
                // instrument's value, which may be null.
                currentcolourname = DashboardColors.NormalTitleText == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultTitleColour) : DashboardColors.NormalTitleText;
                break;
            case 1:
                parameter = BarInstrumentColors.NormalValueText;
                currentcolourname = DashboardColors.NormalValueText == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultValueColour) : DashboardColors.NormalValueText;
                break;
            case 2:
                parameter = BarInstrumentColors.NormalUnitText;
                currentcolourname = DashboardColors.NormalUnitText == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultUnitColour) : DashboardColors.NormalUnitText;
                break;
            case 3:
                parameter = BarInstrumentColors.NormalBarTrack;
                currentcolourname = DashboardColors.NormalBarTrack == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultBarTrackColour) : DashboardColors.NormalBarTrack;
                break;
            case 4:
                parameter = BarInstrumentColors.NormalBarFill;
                currentcolourname = DashboardColors.NormalBarFill == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultBarFillColour) : DashboardColors.NormalBarFill;
                break;
            case 5:
                parameter = BarInstrumentColors.Alarm;
                currentcolourname = DashboardColors.Alarm == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultAlarmColour) : DashboardColors.Alarm;
                break;
            case 6:
                parameter = BarInstrumentColors.WarmingUp;
                currentcolourname = DashboardColors.WarmingUp == null ? HexColorConverter.StringFromColor(ThemeColors.DefaultWarmingUpColour) : DashboardColors.WarmingUp;
                break;
        }

        // Both values are passed under keys looked up from resource text.
        myIntent.PutExtra(ResourceText.GetString(855609), currentcolourname);
        myIntent.PutExtra(ResourceText.GetString(855604), parameter);
        // Request code 0 is used for every row, so the row is told apart by selectedItemIndex
        // alone.
        StartActivityOnce(myIntent, 0);
    }
}
