/*
 * Lists the enabled and disabled colours of an add-mark-button colour set and lets the user change
 * each one through ColourPickerActivity. The launching code assigns the static AddMarkButtonColors
 * before starting this activity. RefreshList reads from that object, and OnItemClick records the
 * tapped row and opens the picker. OnActivityResult then writes the returned colour string back
 * into the same shared object.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using QuickListColor = EvbeFen.Android.QuickListColor;

[Activity(Label = "Colours")]
internal class MarkButtonColourListActivity : PresenterActivity
{
    /// <summary>
    /// Row tapped last, where 0 is enabled, 1 is disabled and -1 means none yet; it persists across
    /// the picker round-trip so the result lands in the right property.
    /// </summary>
    private int selectedIndex;
    private ListView listView;
    private QuickListAdapter adapter;
    /// <summary>
    /// Static, so edits made here are visible to any code holding the same reference after this
    /// activity closes.
    /// </summary>
    private static XmlDashboardColors dashboardColors;
    private static XmlDashboardAddMarkButtonColors addMarkButtonColors;

    private ListView ColourList
    {
        get { return listView; }
        set { listView = value; }
    }

    public static XmlDashboardColors DashboardColors
    {
        get { return dashboardColors; }
        set { dashboardColors = value; }
    }

    public static XmlDashboardAddMarkButtonColors AddMarkButtonColors
    {
        get { return addMarkButtonColors; }
        set { addMarkButtonColors = value; }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.list_activity);
        var toolbar = FindViewById<Toolbar>(Resource.Id.ActionBarToolbar);
        SetActionBar(toolbar);
        if (IsFreshStart)
            selectedIndex = -1;
        else
            selectedIndex = savedInstanceState.GetInt(ResourceText.GetString(860387));
        ColourList = FindViewById<ListView>(Resource.Id.ListItems);
        ((AdapterView) ColourList).ItemClick += OnItemClick;
        // Result is set to Ok before any edit, because changes are applied directly to the shared
        // object rather than returned.
        SetResult(Result.Ok);
        RefreshList();
    }

    protected override void OnDestroy()
    {
        // Clearing only when finishing keeps the shared colours through recreation, where
        // OnDestroy also runs.
        if (IsFinishing)
        {
            DashboardColors = null;
            AddMarkButtonColors = null;
        }

        base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);
        outState.PutInt(ResourceText.GetString(860370), selectedIndex);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        var color = data.GetStringExtra(ResourceText.GetString(856058));
        // Any other index, including -1, changes neither colour but still rebuilds the list.
        switch (selectedIndex)
        {
            case 0:
                AddMarkButtonColors.EnabledColor = color;
                break;
            case 1:
                AddMarkButtonColors.DisabledColor = color;
                break;
        }

        RefreshList();
    }

    private void RefreshList()
    {
        // A missing or unparsable value falls back to a theme colour, so each row always shows a
        // swatch; OnItemClick sends the same fallbacks to the picker.
        var color = HexColorConverter.ParseColor(AddMarkButtonColors.EnabledColor, ThemeColors.ShadowColor);
        var color2 = HexColorConverter.ParseColor(AddMarkButtonColors.DisabledColor, ThemeColors.DividerColor);
        var items = new QuickListItem[2]
        {
            new QuickListColor(ResourceText.GetString(860347), color, null),
            new QuickListColor(ResourceText.GetString(860339), color2, null)
        };
        // A new adapter is built on each refresh rather than updating rows in place.
        adapter = new QuickListAdapter(this, items);
        ColourList.Adapter = adapter;
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        selectedIndex = e.Position;
        string color = null;
        string strArg = null;
        // A position outside 0 and 1 leaves both extras null.
        switch (selectedIndex)
        {
            case 0:
                color = AddMarkButtonColors.EnabledColor;
                strArg = HexColorConverter.ToHex(ThemeColors.ShadowColor);
                break;
            case 1:
                color = AddMarkButtonColors.DisabledColor;
                strArg = HexColorConverter.ToHex(ThemeColors.DividerColor);
                break;
        }

        var intent = new Intent(this, typeof(ColourPickerActivity));
        intent.PutExtra(ResourceText.GetString(860313), color);
        intent.PutExtra(ResourceText.GetString(860330), strArg);
        // Request code 0 is the only one used, and OnActivityResult does not check it.
        StartActivityOnce(intent, 0);
    }
}
