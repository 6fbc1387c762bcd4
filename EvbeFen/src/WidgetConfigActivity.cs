/*
 * Lets the user configure one single-value text dashboard instrument, held in the static
 * TextInstrument, with DefaultColors supplying fallback colours. OnCreate looks up the
 * instrument's parameter reference among the logged-parameter selections, converts it to the
 * current units, draws a preview widget and builds a tappable settings list. Each list tag either
 * opens a text dialog or launches a child activity. Results come back through OnActivityResult or
 * dialog callbacks, which write into TextInstrument and refresh the preview and list. Both statics
 * must be set before launch and are cleared once the activity finishes.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.XmlFiles;

using DrareTo;
using DrareTo.Droid;

[Activity(Label = "Configure widget")]
internal class WidgetConfigActivity : InputDialogActivity
{
    // class instance constants
    private const int RequestSelectParam = 0;
    private const int RequestThreshold = 1;
    private const int RequestColours = 2;

    // class instance fields
    private QuickListItem[] items;
    private ListView listView;
    private DashboardTextWidgetView widgetView;
    private LogMessage[] logParams;
    private EvbeFen.Logging.LogParam logParam, convertedParam;
    /// <summary>
    /// Records whether the pending ThresholdEditActivity result is for the high or the low
    /// threshold. EditThreshold sets it and RequestThreshold clears it.
    /// </summary>
    private Action<XmlDashboardThreshold> thresholdCallback;

    // class instance properties
    private ListView ParamListView { get { return listView; } set { listView = value; } }

    // class static properties
    public static XmlDashboardColors DefaultColors { get; set; }
    /// <summary>
    /// OnCreate reads ParamRef from this at once, so it must be assigned before launch. Edits below
    /// change this object in place.
    /// </summary>
    public static XmlDashboardTextInstrument TextInstrument { get; set; }

    // class instance methods
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Stops before any setup, leaving the views and fields below unset.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.DashboardConfigure);

        ParamListView = FindViewById<ListView>(Resource.Id.listView);

        // -1 is MATCH_PARENT, so the preview fills the frame layout.
        widgetView = new DashboardTextWidgetView(this)
        {
            LayoutParameters = new ViewGroup.LayoutParams(-1, -1)
        };

        var frameLayout = FindViewById<FrameLayout>(Resource.Id.frameLayout);
        frameLayout.AddView(widgetView);

        logParams = LoggingPreferencesManager.Instance.GetLogParamSelections();
        logParam = DashboardParamHelpers.FindLogParam(logParams, TextInstrument.ParamRef);
        // convertedParam drives the preview, while the unconverted logParam is what gets handed
        // back to the parameter picker.
        convertedParam = DashboardParamHelpers.ConvertLogParam(logParam, LoggingPreferencesManager.Instance.Settings.Units);

        // Both read the fields set above, so they must run after the lookup.
        UpdateWidget();
        BuildList();

        ParamListView.ItemClick += OnItemClick;

        var toolBar = FindViewById<Toolbar>(Resource.Id.toolBar);
        SetActionBar(toolBar);
    }

    protected override void OnDestroy()
    {
        if (IsFinishing)
        {
            DefaultColors = null;
            TextInstrument = null;
        }

        base.OnDestroy();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        switch (requestCode)
        {
            case RequestSelectParam:
                if (resultCode != Result.Ok)
                    break;

                // The lookup and unit conversion repeat exactly as in OnCreate, so the preview and
                // the Name row follow the new choice.
                TextInstrument.ParamRef = ParameterSelectActivity.ParseParamRef(data);
                logParam = DashboardParamHelpers.FindLogParam(logParams, TextInstrument.ParamRef);
                convertedParam = DashboardParamHelpers.ConvertLogParam(logParam, LoggingPreferencesManager.Instance.Settings.Units);

                RefreshAll();
                break;
            case RequestThreshold:
                if (resultCode == Result.Ok)
                    thresholdCallback(ThresholdEditActivity.ReadThresholdFromIntent(data));

                // Cleared even on cancel, so the next threshold edit always starts with its own
                // callback.
                thresholdCallback = null;
                break;
            case RequestColours:
                if (resultCode != Result.Ok)
                    break;

                // The list shows no colour values, so only the preview is redrawn.
                UpdateWidget();
                break;
        }
    }

    // private instance methods
    private void BuildList()
    {
        // Missing values show as "-" or a resource string, so no row displays null.
        var name = TextInstrument.ParamRef?.Name ?? "-";
        var title = TextInstrument.Title ?? ResourceText.GetString(853919);
        var unit = TextInstrument.Unit ?? ResourceText.GetString(853919);
        // ToString runs only when a threshold value is set.
        var thresholdHigh = TextInstrument.ThresholdHigh.Value?.ToString() ?? "-";
        var thresholdLow = TextInstrument.ThresholdLow.Value?.ToString() ?? "-";

        var list = new List<QuickListItem>();

        list.Add(new QuickListSpacer());
        list.Add(new QuickListNameValue("Name", name, "Name"));

        list.Add(new QuickListHeader("Configuration"));
        list.Add(new QuickListNameValue("Title", title, "Title"));
        list.Add(new QuickListNameValue("Unit", unit, "Unit"));
        list.Add(new QuickListText("Select Colors", "ColorStyles"));

        list.Add(new QuickListHeader("Threshold"));
        list.Add(new QuickListNameValue("Selected high value", thresholdHigh, "ThresholdHigh"));
        list.Add(new QuickListNameValue("Selected low value", thresholdLow, "ThresholdLow"));

        // items keeps the adapter's order, so OnItemClick can map a click position back to its
        // tag.
        items = list.ToArray();
        ParamListView.Adapter = new QuickListAdapter(this, items);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // A tag matching no case below falls through with no action.
        var tag = (string)items[e.Position].Tag;

        switch (tag)
        {
            case "Name":
                var intent = new Intent(this, typeof(ParameterSelectActivity));
                intent.PutExtra(ResourceText.GetString(853234), 1);

                // The current parameter is passed to the picker only when one was resolved.
                // Otherwise the picker opens with no selection extras.
                var paramRef = logParam != null ? new EvbeFen.XmlFiles.XmlLogParamRef(logParam) : null;
                if (paramRef != null)
                    ParameterSelectActivity.PutParamRefExtras(intent, paramRef);

                StartActivityOnce(intent, RequestSelectParam);
                break;
            case "Title":
                ShowTextInputDialog("Edit Title", TextInstrument.Title, OnTitleEdited);
                break;
            case "Unit":
                ShowTextInputDialog("Edit Unit", TextInstrument.Unit, OnUnitEdited);
                break;
            case "ColorStyles":
                // The colour sets are handed over through ColoursActivity's statics, not the
                // intent.
                ColoursActivity.DashboardColors = DefaultColors;
                ColoursActivity.TextInstrumentColors = TextInstrument.Colors;
                StartActivityOnce(typeof(ColoursActivity), RequestColours);
                break;
            case "ThresholdHigh":
                EditThreshold("Edit High Threshold", TextInstrument.ThresholdHigh, OnHighThresholdEdited);
                break;
            case "ThresholdLow":
                EditThreshold("Edit Low Threshold", TextInstrument.ThresholdLow, OnLowThresholdEdited);
                break;
        }
    }

    private void RefreshAll()
    {
        UpdateWidget();
        BuildList();
    }

    private void UpdateWidget()
    {
        widgetView.Colors = DashboardParamHelpers.MergeTextColors(DefaultColors, TextInstrument.Colors);

        // convertedParam may be null here when the parameter reference matched nothing.
        widgetView.NameLabel.Text = DashboardParamHelpers.GetSingleParamTitle(TextInstrument, convertedParam);
        widgetView.UnitLabel.Text = DashboardParamHelpers.GetSingleParamUnit(TextInstrument, convertedParam);

        var range = DashboardParamHelpers.GetDisplayRange(convertedParam);

        // With a parameter, its value is formatted to the range's step. Without one, the range's
        // label is shown instead.
        widgetView.ValueLabel.Text = convertedParam != null
            ? convertedParam.GetDisplayString(range.Step)
            : range.Label;
    }

    private void EditThreshold(string title, XmlDashboardThreshold threshold, Action<XmlDashboardThreshold> callback)
    {
        // The instrument's own colours win over the defaults.
        var alarm = TextInstrument.Colors.Alarm ?? DefaultColors.Alarm;
        var warmingUp = TextInstrument.Colors.WarmingUp ?? DefaultColors.WarmingUp;

        // Stored before launch so OnActivityResult can route the result to the right threshold.
        thresholdCallback = callback;

        var intent = new Intent(this, typeof(ThresholdEditActivity));
        ThresholdEditActivity.PutStringExtras(alarm, warmingUp, intent);
        ThresholdEditActivity.WriteThresholdToIntent(threshold, intent);

        StartActivityOnce(intent, RequestThreshold);
    }

    /// <summary>
    /// Each edit handler sets one property and then calls RefreshAll, which redraws both preview
    /// and list even where only one shows the changed value.
    /// </summary>
    private void OnTitleEdited(string value)
    {
        TextInstrument.Title = value;
        RefreshAll();
    }

    private void OnUnitEdited(string value)
    {
        TextInstrument.Unit = value;
        RefreshAll();
    }
    
    /// <summary>
    /// Reached through thresholdCallback from OnActivityResult, and only on Result.Ok.
    /// </summary>
    private void OnHighThresholdEdited(XmlDashboardThreshold value)
    {
        TextInstrument.ThresholdHigh = value;
        RefreshAll();
    }

    private void OnLowThresholdEdited(XmlDashboardThreshold value)
    {
        TextInstrument.ThresholdLow = value;
        RefreshAll();
    }
}
