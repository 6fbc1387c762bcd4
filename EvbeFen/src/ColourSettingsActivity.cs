/*
 * Shows ten colour settings as a tappable list, lets the user change each one in
 * ColourPickerActivity, and hands all ten back to the caller. The colour strings come from the
 * launching intent on a fresh start, or from the saved bundle when the activity is recreated. A
 * tap stores the row position in sIndex and opens the picker. The picker's result is written to
 * the field that sIndex selects, and the list is then rebuilt. Row order in InitListView, the
 * cases in ListView_ItemClick and the chain in OnActivityResult must all use the same positions
 * 0–9.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "Default colours")]
internal class ColourSettingsActivity : PresenterActivity
{
    ListView listView;
    QuickListAdapter mAdapter;
    /// <summary>
    /// The ten colour strings are kept in list-row order, from background at position 0 to disabled
    /// text at position 9, and are returned to the caller unchanged unless a picker result replaces
    /// them.
    /// </summary>
    string mBackgroundColour;
    string mHintTextColour;
    string mPrimaryTextColour;
    string mSecondaryTextColour;
    string mPanelBackgroundColour;
    string mBorderColour;
    string mAccentColour;
    string mLinkColour;
    string mContentBackgroundColour;
    string mDisabledTextColour;
    /// <summary>
    /// Position of the last tapped row, or -1 on a fresh start before any tap. OnActivityResult
    /// uses it to decide which colour field receives the picked value. Values outside 0–9 leave
    /// every field untouched.
    /// </summary>
    int sIndex;

    ListView ControlsListView
    {
        get { return listView; }
        set { listView = value; }
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // When the base class reports a redirected launch, the method returns before the layout,
        // fields and list are set up.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.list_layout);

        var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        SetActionBar(toolbar);

        // A fresh start reads the incoming colours from the intent extras. A recreation restores
        // them, and the pending row index, from the saved bundle instead.
        if (IsFreshStart)
        {
            mBackgroundColour = this.Intent.GetStringExtra(ResourceText.GetString(854196));
            mHintTextColour = this.Intent.GetStringExtra(ResourceText.GetString(854159));
            mPrimaryTextColour = this.Intent.GetStringExtra(ResourceText.GetString(854143));
            mSecondaryTextColour = this.Intent.GetStringExtra(ResourceText.GetString(854105));
            mPanelBackgroundColour = this.Intent.GetStringExtra(ResourceText.GetString(854074));
            mBorderColour = this.Intent.GetStringExtra(ResourceText.GetString(854177));
            mAccentColour = this.Intent.GetStringExtra(ResourceText.GetString(854153));
            mLinkColour = this.Intent.GetStringExtra(ResourceText.GetString(854127));
            mContentBackgroundColour = this.Intent.GetStringExtra(ResourceText.GetString(854102));
            mDisabledTextColour = this.Intent.GetStringExtra(ResourceText.GetString(854175));
            sIndex = -1;
        }
        else
        {
            mBackgroundColour = savedInstanceState.GetString(ResourceText.GetString(854196));
            mHintTextColour = savedInstanceState.GetString(ResourceText.GetString(854159));
            mPrimaryTextColour = savedInstanceState.GetString(ResourceText.GetString(854143));
            mSecondaryTextColour = savedInstanceState.GetString(ResourceText.GetString(854105));
            mPanelBackgroundColour = savedInstanceState.GetString(ResourceText.GetString(854074));
            mBorderColour = savedInstanceState.GetString(ResourceText.GetString(854177));
            mAccentColour = savedInstanceState.GetString(ResourceText.GetString(854153));
            mLinkColour = savedInstanceState.GetString(ResourceText.GetString(854127));
            mContentBackgroundColour = savedInstanceState.GetString(ResourceText.GetString(854102));
            mDisabledTextColour = savedInstanceState.GetString(ResourceText.GetString(854175));
            sIndex = savedInstanceState.GetInt(ResourceText.GetString(854059));
        }
        // The list view must be assigned before InitListView, because that method sets the adapter
        // on ControlsListView. The click handler is attached only here, so later InitListView
        // calls can rebuild the list without adding the handler again.
        ControlsListView = this.FindViewById<ListView>(Resource.Id.controlsListView);
        InitListView();
        ControlsListView.ItemClick += ListView_ItemClick;

    }
    protected override void OnSaveInstanceState(Bundle outState)
    {
        base.OnSaveInstanceState(outState);

        // Saves all ten strings plus sIndex, so a recreated activity can keep edits made so far
        // and still route a picker result that arrives after recreation.
        outState.PutString(ResourceText.GetString(854436), mBackgroundColour);
        outState.PutString(ResourceText.GetString(854458), mHintTextColour);
        outState.PutString(ResourceText.GetString(854502), mPrimaryTextColour);
        outState.PutString(ResourceText.GetString(854027), mSecondaryTextColour);
        outState.PutString(ResourceText.GetString(854042), mPanelBackgroundColour);
        outState.PutString(ResourceText.GetString(854476), mBorderColour);
        outState.PutString(ResourceText.GetString(854486), mAccentColour);
        outState.PutString(ResourceText.GetString(854442), mLinkColour);
        outState.PutString(ResourceText.GetString(854514), mContentBackgroundColour);
        outState.PutString(ResourceText.GetString(854520), mDisabledTextColour);
        outState.PutInt(ResourceText.GetString(854417), sIndex);
    }
    

    public override void OnBackPressed()
    {
        // The result carries all ten current strings, whether or not the user changed them.
        var returnIntent = new Intent();
        returnIntent.PutExtra(ResourceText.GetString(854400), mBackgroundColour);
        returnIntent.PutExtra(ResourceText.GetString(854387), mHintTextColour);
        returnIntent.PutExtra(ResourceText.GetString(854371), mPrimaryTextColour);
        returnIntent.PutExtra(ResourceText.GetString(854300), mSecondaryTextColour);
        returnIntent.PutExtra(ResourceText.GetString(854355), mPanelBackgroundColour);
        returnIntent.PutExtra(ResourceText.GetString(854336), mBorderColour);
        returnIntent.PutExtra(ResourceText.GetString(854397), mAccentColour);
        returnIntent.PutExtra(ResourceText.GetString(854285), mLinkColour);
        returnIntent.PutExtra(ResourceText.GetString(854334), mContentBackgroundColour);
        returnIntent.PutExtra(ResourceText.GetString(854306), mDisabledTextColour);

        // The result is set before base.OnBackPressed, because the default back handling finishes
        // the activity, and the result must be in place before that happens.
        SetResult(Result.Ok, returnIntent);
        base.OnBackPressed();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        // Neither requestCode nor resultCode is examined. The picked string goes to the field
        // chosen by sIndex. For example, tapping the third row sets sIndex to 2, so the returned
        // value replaces mPrimaryTextColour.
        string sData = data.GetStringExtra(ResourceText.GetString(856058));

        if (sIndex == 0)
            mBackgroundColour = sData;
        else if (sIndex == 1)
            mHintTextColour = sData;
        else if (sIndex == 2)
            mPrimaryTextColour = sData;
        else if (sIndex == 3)
            mSecondaryTextColour = sData;
        else if (sIndex == 4)
            mPanelBackgroundColour = sData;
        else if (sIndex == 5)
            mBorderColour = sData;
        else if (sIndex == 6)
            mAccentColour = sData;
        else if (sIndex == 7)
            mLinkColour = sData;
        else if (sIndex == 8)
            mContentBackgroundColour = sData;
        else if (sIndex == 9)
            mDisabledTextColour = sData;
        // Rebuilding the list makes the changed row show its new colour.
        InitListView();
    }

    void InitListView()
    {
        // Each stored string is converted to a Color paired with its matching ThemeColors value,
        // which acts as the fallback argument for that setting.
        Android.Graphics.Color col = HexColorConverter.ConvertStringToColor(mBackgroundColour, ThemeColors.DefaultBackground);

        var hintTextColour = HexColorConverter.ConvertStringToColor(mHintTextColour, ThemeColors.HintTextColor);
        var primaryTextColour = HexColorConverter.ConvertStringToColor(mPrimaryTextColour, ThemeColors.PrimaryTextColor);
        var secondaryTextColour = HexColorConverter.ConvertStringToColor(mSecondaryTextColour, ThemeColors.SecondaryTextColor);
        var panelBackgroundColour = HexColorConverter.ConvertStringToColor(mPanelBackgroundColour, ThemeColors.PanelBackground);
        var borderColour = HexColorConverter.ConvertStringToColor(mBorderColour, ThemeColors.BorderColor);
        var accentColour = HexColorConverter.ConvertStringToColor(mAccentColour, ThemeColors.AccentColor);
        var linkColour = HexColorConverter.ConvertStringToColor(mLinkColour, ThemeColors.LinkColor);
        var contentBackgroundColour = HexColorConverter.ConvertStringToColor(mContentBackgroundColour, ThemeColors.ContentBackground);
        var disabledTextColour = HexColorConverter.ConvertStringToColor(mDisabledTextColour, ThemeColors.DisabledTextColor);

        // The array order sets the row positions 0–9. Reordering or inserting an item here
        // requires the same change in ListView_ItemClick and OnActivityResult, or picked colours
        // will land in the wrong field.
        QuickListItem[] listItems =
        {
                new QuickListColor (ResourceText.GetString(855805), col, null),
                new QuickListColor (ResourceText.GetString(855798), hintTextColour, null),
                new QuickListColor (ResourceText.GetString(855768), primaryTextColour, null),
                new QuickListColor (ResourceText.GetString(855754), secondaryTextColour, null),
                new QuickListColor (ResourceText.GetString(855741), panelBackgroundColour, null),
                new QuickListColor (ResourceText.GetString(855724), borderColour, null),
                new QuickListColor (ResourceText.GetString(855708), accentColour, null),
                new QuickListColor (ResourceText.GetString(855698), linkColour, null),
                new QuickListColor (ResourceText.GetString(855695), contentBackgroundColour, null),
                new QuickListColor (ResourceText.GetString(855669), disabledTextColour, null)
        };
        // Each call creates a new adapter that replaces the previous one, rather than updating
        // items in place.
        mAdapter = new QuickListAdapter(this, listItems);
        ControlsListView.Adapter = mAdapter;
    }

    void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The row position is recorded before the picker launches, because OnActivityResult relies
        // on it later to route the returned colour.
        sIndex = e.Position;
        string color = null;
        string defaultColor = null;
        // This flag is sent to the picker as true for every row except position 0, where case 0
        // sets it to false.
        var isDeafultColor = true;
        // Each case passes the row's current string, which may be null if the caller supplied
        // none, together with its ThemeColors value converted to a string as the default. A
        // position outside 0–9 leaves both as null.
        switch (sIndex)
        {
            case 0:
                color = mBackgroundColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.DefaultBackground);
                isDeafultColor = false;
                break;
            case 1:
                color = mHintTextColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.HintTextColor);
                break;
            case 2:
                color = mPrimaryTextColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.PrimaryTextColor);
                break;
            case 3:
                color = mSecondaryTextColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.SecondaryTextColor);
                break;
            case 4:
                color = mPanelBackgroundColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.PanelBackground);
                break;
            case 5:
                color = mBorderColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.BorderColor);
                break;
            case 6:
                color = mAccentColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.AccentColor);
                break;
            case 7:
                color = mLinkColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.LinkColor);
                break;
            case 8:
                color = mContentBackgroundColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.ContentBackground);
                break;
            case 9:
                color = mDisabledTextColour;
                defaultColor = HexColorConverter.ConvertColorToString(ThemeColors.DisabledTextColor);
                break;
        }

        // The picker receives three extras: the current colour, the default colour and the flag.
        var intent = new Intent(this, typeof(ColourPickerActivity));
        intent.PutExtra(ResourceText.GetString(855638), color);
        intent.PutExtra(ResourceText.GetString(855643), defaultColor);
        intent.PutExtra(ResourceText.GetString(855662), isDeafultColor);
        // The picker is started with request code 0. OnActivityResult does not check this code, so
        // sIndex alone identifies the row.
        StartActivityOnce(intent, 0);

    }
}
