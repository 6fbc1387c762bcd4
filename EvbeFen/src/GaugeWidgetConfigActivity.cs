/*
 * Lets the user edit one dashboard gauge instrument, held in the static GaugeInstrument, against
 * the dashboard-wide DashboardColors, with a live preview above a property list. OnCreate loads
 * the saved log parameter selections, resolves the instrument's parameter and converts it to the
 * current units, then builds the list (Update) and draws the preview (UpdateGaugeWidget). Taps on
 * list rows are dispatched by string tag to text or number dialogs or to parameter, colour and
 * threshold editor activities. Each accepted edit writes straight into GaugeInstrument and then
 * refreshes the preview and the list. Threshold results come back through OnActivityResult, where
 * a stored callback applies them; the row tag that chose that callback is saved with instance
 * state so it can be rebuilt after recreation.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using EvbeFen.XmlFiles;
using DrareTo;
using DrareTo.Droid;

[Activity(Label = "Configure widget")]
internal class GaugeWidgetConfigActivity : InputDialogActivity
{
    /// <summary>
    /// Request codes passed when launching child activities; OnActivityResult switches on them to
    /// tell which editor has returned.
    /// </summary>
    private const int OPERATION_REQUEST_SELECT_PARAM = 0;
    private const int OPERATION_REQUEST_EDIT_THRESHOLD = 1;
    private const int OPERATION_REQUEST_EDIT_WIDGET_COLORS = 2;

    private ListView ListView { get; set; }
    /// <summary>
    /// Rows in the order they were handed to the adapter; ListView_ItemClick indexes this array
    /// with the clicked position, so it must be replaced together with the adapter, as Update does.
    /// </summary>
    private QuickListItem[] quickListItems;
    private DashboardGaugeWidgetView GaugeView;
    /// <summary>
    /// Log parameter selections read once in OnCreate; every later parameter lookup searches this
    /// snapshot rather than rereading the preferences.
    /// </summary>
    private LogMessage[] cachedLogParams;
    private LogParam selectedParam;
    /// <summary>
    /// selectedParam converted to the units in the logging settings; the preview's title, unit,
    /// range and sample value all come from it, so it must be recomputed whenever selectedParam
    /// changes.
    /// </summary>
    private LogParam LogParamOnUnits;
    /// <summary>
    /// Pending action for the threshold editor's result, set just before that editor starts and
    /// cleared when its result arrives, whether accepted or cancelled.
    /// </summary>
    private Action<XmlDashboardThreshold> onEditThresholdCallback;
    /// <summary>
    /// Row tag of the threshold being edited; saved in instance state so CreateThresholdCallback
    /// can rebuild the callback after the activity is recreated.
    /// </summary>
    private string editThresholdTag;

    /// <summary>
    /// Shared with the caller rather than passed in the intent, and edits here change
    /// GaugeInstrument in place. GaugeInstrument must be non-null once OnCreate gets past the
    /// redirect check, since it is dereferenced there.
    /// </summary>
    public static XmlDashboardColors DashboardColors { get; set; }
    public static XmlDashboardGaugeInstrument GaugeInstrument { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // The tag is restored before the redirect check, so a pending threshold edit is not lost
        // even when the rest of setup is skipped.
        if (savedInstanceState != null)
            editThresholdTag = savedInstanceState.GetString("edit_threshold_tag");

        // On a redirected launch no views are built and the remaining fields stay null.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.gauge_dashboard_edit);

        cachedLogParams = LoggingPreferencesManager.Instance.GetLogParamSelections();
        selectedParam = DashboardParamHelpers.FindLogParam(cachedLogParams, GaugeInstrument.ParamRef);

        ListView = FindViewById<ListView>(Resource.Id.PropertiesListView);

        var toolbar = FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar);
        SetActionBar(toolbar);

        GaugeView = new DashboardGaugeWidgetView(this) { LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent) };
        var gaugeFrame = FindViewById<FrameLayout>(Resource.Id.gaugeFrame);
        gaugeFrame.AddView(GaugeView);

        ListView.ItemClick += ListView_ItemClick;

        // Must run before UpdateGaugeWidget below, which reads LogParamOnUnits and, when it is
        // null, shows range.Label instead of a formatted value.
        LogParamOnUnits = DashboardParamHelpers.ConvertLogParam(selectedParam, LoggingPreferencesManager.Instance.Settings.Units);

        Update();

        UpdateGaugeWidget();
    }

    protected override void OnDestroy()
    {
        // The shared statics are released only on a real finish; on a configuration change the
        // recreated activity still needs them.
        if (IsFinishing)
        {
            // clear static reference
            DashboardColors = null;
            GaugeInstrument = null;
        }

        base.OnDestroy();
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
        outState.PutString("edit_threshold_tag", editThresholdTag);
        base.OnSaveInstanceState(outState);
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
    {
        switch (requestCode)
        {
            case OPERATION_REQUEST_SELECT_PARAM:
                if (resultCode == Result.Ok)
                {
                    // The returned reference replaces the instrument's, then the same lookup and
                    // unit conversion as in OnCreate refresh selectedParam and LogParamOnUnits
                    // before the redraw.
                    GaugeInstrument.ParamRef = ParameterSelectActivity.ParseParamRef(data);
                    selectedParam = DashboardParamHelpers.FindLogParam(cachedLogParams, GaugeInstrument.ParamRef);
                    LogParamOnUnits = DashboardParamHelpers.ConvertLogParam(selectedParam, LoggingPreferencesManager.Instance.Settings.Units);
                    UpdateGaugeWidget();
                    Update();
                }
                break;
            case OPERATION_REQUEST_EDIT_THRESHOLD:
                if (resultCode == Result.Ok)
                {
                    // The callback is held in an instance field, so if the activity is recreated
                    // while the threshold editor is open, it is rebuilt from the saved tag.
                    if (onEditThresholdCallback == null)
                        onEditThresholdCallback = CreateThresholdCallback(editThresholdTag);
                    if (onEditThresholdCallback != null)
                        onEditThresholdCallback(ThresholdEditActivity.ReadThresholdFromIntent(data));
                }
                // Cleared even on cancel, so a later threshold result cannot apply a stale
                // callback or tag.
                onEditThresholdCallback = null;
                editThresholdTag = null;
                break;
            case OPERATION_REQUEST_EDIT_WIDGET_COLORS:
                if (resultCode == Result.Ok)
                {
                    // The list shows no colour values, so only the preview is redrawn.
                    UpdateGaugeWidget();
                }
                break;

        }
    }

    /// <summary>
    /// Rebuilds every row from the current GaugeInstrument and installs a new adapter. An unset
    /// title, unit, min or max shows the btn_select_param_widget_gauge string as a prompt, and an
    /// unset threshold shows tap_to_edit_threshold; for example Min null shows the prompt while Min
    /// 0 shows "0".
    /// </summary>
    private void Update()
    {
        var itemList = new List<QuickListItem>();

        var paramRef = GaugeInstrument.ParamRef;
        var paramName = paramRef == null ? null : paramRef.Name;

        if(paramName == null)
        {
            paramName = AndroidHelper.GetString(Resource.String.btn_select_param_widget_gauge);
        }

        var title = GaugeInstrument.Title;
        if (title == null) title = AndroidHelper.GetString(Resource.String.btn_select_param_widget_gauge);

        var units = GaugeInstrument.Unit;
        if (units == null) units = AndroidHelper.GetString(Resource.String.btn_select_param_widget_gauge);

        var min = GaugeInstrument.Min == null ? AndroidHelper.GetString(Resource.String.btn_select_param_widget_gauge) : GaugeInstrument.Min.ToString();
        var max = GaugeInstrument.Max == null ? AndroidHelper.GetString(Resource.String.btn_select_param_widget_gauge) : GaugeInstrument.Max.ToString();

        // Only the threshold's Value is tested, so ThresholdHigh and ThresholdLow themselves must
        // be non-null.
        var highThreshold = GaugeInstrument.ThresholdHigh.Value == null ? AndroidHelper.GetString(Resource.String.tap_to_edit_threshold) : GaugeInstrument.ThresholdHigh.Value.ToString();
        var lowThreshold = GaugeInstrument.ThresholdLow.Value == null ? AndroidHelper.GetString(Resource.String.tap_to_edit_threshold) : GaugeInstrument.ThresholdLow.Value.ToString();

        // The last argument of each QuickListNameValue is the tag ListView_ItemClick switches on;
        // renaming one breaks its handler, and the threshold tags also feed
        // CreateThresholdCallback.
        itemList.Add(new QuickListSpacer());
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.tap_to_change_param), paramName, "tap_to_change_param"));
        itemList.Add(new QuickListHeader(""));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.tap_to_change_title), title, "tap_to_change_title"));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.tap_to_change_units), units, "tap_to_change_units"));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.tap_to_change_min), min, "tap_to_change_min"));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.tap_to_change_max), max, "tap_to_change_max"));
        // The switch writes ShowPeak directly, without redrawing the preview or rebuilding the
        // list.
        itemList.Add(new QuickListSwitch(AndroidHelper.GetString(Resource.String.show_peak), GaugeInstrument.ShowPeak, (obj, args) => GaugeInstrument.ShowPeak = args, null));
        itemList.Add(new QuickListText(AndroidHelper.GetString(Resource.String.low_threshold_desc), AndroidHelper.GetString(Resource.String.low_threshold_annotation)));
        itemList.Add(new QuickListHeader(AndroidHelper.GetString(Resource.String.thresholds)));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.high_threshold), highThreshold, "tap_to_edit_high_threshold"));
        itemList.Add(new QuickListNameValue(AndroidHelper.GetString(Resource.String.low_threshold), lowThreshold, "tap_to_edit_low_threshold"));

        quickListItems = itemList.ToArray();
        ListView.Adapter = new QuickListAdapter(this, quickListItems);
    }

    /// <summary>
    /// Maps the clicked row to its tag and starts the matching editor; a tag that matches no case
    /// does nothing. Dialog edits take effect at once in their callbacks, while parameter, colour
    /// and threshold edits finish in OnActivityResult.
    /// </summary>
    private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var tag = (String)quickListItems[e.Position].Tag;

        switch (tag)
        {
            case "tap_to_change_param":
                {
                    var logParamSelectIntent = new Intent(this, typeof(ParameterSelectActivity));
                    logParamSelectIntent.PutExtra("OPERATION_REQUEST", 1);

                    // Without a resolved parameter the selector is launched with no reference
                    // extras.
                    if (selectedParam != null)
                    {
                        var xmlParamRef = new XmlLogParamRef(selectedParam);
                        ParameterSelectActivity.PutParamRefExtras(logParamSelectIntent, xmlParamRef);
                    }

                    StartActivityOnce(logParamSelectIntent, OPERATION_REQUEST_SELECT_PARAM);
                }
                break;
            case "tap_to_change_title":
                // Each dialog callback stores the input, then redraws the preview and rebuilds the
                // list so the row shows the new value.
                ShowTextInputDialog(AndroidHelper.GetString(Resource.String.tap_to_change_title), GaugeInstrument.Title, (input) =>
                 {
                     GaugeInstrument.Title = input;
                     UpdateGaugeWidget();
                     Update();
                 });
                break;
            case "tap_to_change_units":
                ShowTextInputDialog(AndroidHelper.GetString(Resource.String.tap_to_change_units), GaugeInstrument.Unit, (input) =>
                {
                    GaugeInstrument.Unit = input;
                    UpdateGaugeWidget();
                    Update();
                });
                break;
            case "tap_to_change_min":
                ShowNumberInputDialog(AndroidHelper.GetString(Resource.String.tap_to_change_min), GaugeInstrument.Min, (input) =>
                {
                    GaugeInstrument.Min = input;
                    UpdateGaugeWidget();
                    Update();
                });
                break;
            case "tap_to_change_max":
                ShowNumberInputDialog(AndroidHelper.GetString(Resource.String.tap_to_change_max), GaugeInstrument.Max, (input) =>
                {
                    GaugeInstrument.Max = input;
                    UpdateGaugeWidget();
                    Update();
                });
                break;
            case "tap_to_change_widget_colors":
                // The colour editor receives the colour objects through its static properties
                // rather than through the intent.
                ColourListActivity.DashboardColors = DashboardColors;
                ColourListActivity.GaugeColors = GaugeInstrument.Colors;
                StartActivityOnce(typeof(ColourListActivity), OPERATION_REQUEST_EDIT_WIDGET_COLORS);
                break;
            case "tap_to_edit_high_threshold":
                // The tag is recorded before launching so the callback can be rebuilt if this
                // activity is recreated while the editor is open.
                editThresholdTag = tag;
                ShowEditThresholdActivity(AndroidHelper.GetString(Resource.String.edit_high_threshold), GaugeInstrument.ThresholdHigh, (tresholdValue) =>
                {
                    GaugeInstrument.ThresholdHigh = tresholdValue;
                    UpdateGaugeWidget();
                    Update();
                });
                break;
            case "tap_to_edit_low_threshold":
                editThresholdTag = tag;
                ShowEditThresholdActivity(AndroidHelper.GetString(Resource.String.edit_low_threshold), GaugeInstrument.ThresholdLow, (tresholdValue) =>
                {
                    GaugeInstrument.ThresholdLow = tresholdValue;
                    UpdateGaugeWidget();
                    Update();
                });
                break;
        }
    }

    /// <summary>
    /// Redraws the preview from GaugeInstrument and LogParamOnUnits: gauge colours merged over the
    /// dashboard colours, title and unit, and min and max taken from the instrument or the
    /// parameter's display range. With no live data, the needle and value label are set to
    /// range.Step as a sample reading.
    /// </summary>
    private void UpdateGaugeWidget()
    {
        GaugeView.Colors = DashboardParamHelpers.MergeGaugeColors(DashboardColors, GaugeInstrument.Colors);

        GaugeView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(GaugeInstrument, LogParamOnUnits);
        GaugeView.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(GaugeInstrument, LogParamOnUnits);

        var range = DashboardParamHelpers.GetDisplayRange(LogParamOnUnits);

        GaugeView.Min = DashboardParamHelpers.GetGaugeMin(GaugeInstrument, range);
        GaugeView.Max = DashboardParamHelpers.GetGaugeMax(GaugeInstrument, range);

        GaugeView.Value = range.Step;
        GaugeView.ValueLabel.Text = LogParamOnUnits != null ? LogParamOnUnits.GetDisplayString(range.Step) : range.Label;
    }

    /// <summary>
    /// Per-gauge alarm and warming-up colours win, and each falls back separately to the
    /// dashboard's when null; a gauge with only an alarm colour still gets the dashboard warming-up
    /// colour. GaugeInstrument.Colors must be non-null.
    /// </summary>
    private void ShowEditThresholdActivity(String title, XmlDashboardThreshold xmlDashboardThreshold, Action<XmlDashboardThreshold> onEditThreshold)
    {
        var colors = GaugeInstrument.Colors.Alarm;
        if (colors == null)
            colors = DashboardColors.Alarm;

        var warmup = GaugeInstrument.Colors.WarmingUp;
        if (warmup == null)
            warmup = DashboardColors.WarmingUp;

        // Stored before the start so that OnActivityResult finds it when this instance survives
        // until the result arrives.
        onEditThresholdCallback = onEditThreshold;
        var intent = new Intent(this, typeof(ThresholdEditActivity));
        ThresholdEditActivity.PutStringExtras(colors, warmup, intent);
        ThresholdEditActivity.WriteThresholdToIntent(xmlDashboardThreshold, intent);
        StartActivityOnce(intent, OPERATION_REQUEST_EDIT_THRESHOLD);
    }

    /// <summary>
    /// Rebuilds the same actions the threshold rows set up in ListView_ItemClick, keyed by the
    /// saved tag; any other tag, null included, yields null and the result is dropped.
    /// </summary>
    private Action<XmlDashboardThreshold> CreateThresholdCallback(string tag)
    {
        if (tag == "tap_to_edit_high_threshold")
            return (threshold) => { GaugeInstrument.ThresholdHigh = threshold; UpdateGaugeWidget(); Update(); };
        if (tag == "tap_to_edit_low_threshold")
            return (threshold) => { GaugeInstrument.ThresholdLow = threshold; UpdateGaugeWidget(); Update(); };
        return null;
    }
}
