/*
 * Builds a settings page for a dashboard LED widget bound to a digital log parameter, with a live
 * preview widget above a quick list of options. ViewDidLoad loads the ECU log selections, resolves
 * Model.ParamRef into a DigitalLogParam, then fills the list and refreshes the preview. Taps on
 * list rows are routed by row tag to a parameter picker, a title dialog or an LED colour page, and
 * each callback writes to Model before rebuilding the list and preview. Model and the cached
 * _currentLogParam are the shared state every step reads.
 */
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Android;
using EvbeFen.Logging;
using DrareTo;

class DigitalParamController : SettingsPageBase
{
    //~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~`
    QuickListItem[] _quickListItems;
    DashboardLedWidgetView _widget;
    DigitalLogParam _currentLogParam;
    ParamBlock[] _vehicleLogParams;
    LedInstrument _dashboardLedWidget;
    /// <summary>
    /// Must be assigned before ViewDidLoad runs, because loading reads Model.ParamRef and
    /// Model.Title without a null check on Model.
    /// </summary>
    public LedInstrument Model
    {
        get { return _dashboardLedWidget; }
        set
        {
            _dashboardLedWidget = value;
        }
    }

    //............................................................
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        _widget = new DashboardLedWidgetView(Activity)
        {
            LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent, 
                ViewGroup.LayoutParams.MatchParent),
        };

        //Add the widget to the view
        ButtonContainer.AddView(_widget);

        // Kept in a field so the picker callback can resolve a newly chosen reference against the
        // same groups later.
        _vehicleLogParams = SettingsManager.Instance.GetEcuLogSelections();

        // The as cast leaves _currentLogParam null when the reference is not found or is not
        // digital, which is why the click handler checks it before use.
        _currentLogParam = LogParamHelpers.FindParamInGroups(_vehicleLogParams, Model.ParamRef) as DigitalLogParam;

        //Populate the quick list
        PopulateQuickList();

        //Update the widget color
        UpdateWidget();

        ItemList.ItemClick += ListView_ItemClick;
    }

    //............................................................
    private void PopulateQuickList()
    {
        ParamReference logParam = Model.ParamRef;

        string logParamRefStrVal = logParam?.Name ?? "None";
        string titleStrVal = Model.Title ?? "None";

        // Rebuilt from scratch on every call, so row positions used by the click handler always
        // match the current adapter.
        _quickListItems = new QuickListItem[]
        {
            new QuickListSpacer(),
            new QuickListNameValue("Parameter", logParamRefStrVal, StringTable.GetString(123801)),
            new QuickListHeader("Configuration"),
            new QuickListNameValue("Display text", titleStrVal, StringTable.GetString(123783)),
            new QuickListText(StringTable.GetString(123672), StringTable.GetString(123657)),
        };

        ItemList.Adapter = new QuickListAdapter(Activity, _quickListItems);
    }

    //............................................................
    void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The tag of the tapped row picks the action by comparison with string table entries.
        string tag = _quickListItems[e.Position].Tag as string;
        if (tag == StringTable.GetString(123801))
        {
            // The picker is limited to digital parameters, so the callback below casts the found
            // parameter directly to DigitalLogParam.
            ParamPickerFragment pickerView = new ParamPickerFragment(){Filter = ParamPickerFragment.ParamFilter.Digital};
            if (_currentLogParam != null)
                pickerView.SelectedParam = new ParamReference(_currentLogParam);
            pickerView.ParamSelected += (s1, e1) =>
            {
                Model.ParamRef = pickerView.SelectedParam;
                _currentLogParam = (DigitalLogParam)LogParamHelpers.FindParamInGroups(_vehicleLogParams, Model.ParamRef);
                // A new parameter replaces the state colours with a fresh set built from the theme
                // for its states.
                Model.StateColors = GetStateColor(_currentLogParam.States);
                PopulateQuickList();
                UpdateWidget();
            };
            NavigationController.PushViewController(pickerView, true);
        }
        else if (tag == StringTable.GetString(123783))
        {
            ShowTextInputDialog(StringTable.GetString(123409), Model.Title, x =>
            {
                Model.Title = x;
                UpdateView();
            });
        }
        else if (tag == StringTable.GetString(123808))
        {
            LedColorSettingsController colorController = new LedColorSettingsController(){PrimarySource = Scheme, SecondarySource = Model.Colors};
            if (_currentLogParam != null)
            {
                string[] stateNames = _currentLogParam.States.Select(x => x.Name).ToArray();
                // If the colour count no longer matches the state count, for example 3 states but
                // 2 stored colours, the colours are rebuilt so names and values line up one to
                // one.
                if (stateNames.Length != Model.StateColors.Length)
                    Model.StateColors = GetStateColor(_currentLogParam.States);
                colorController.ColorNames = stateNames;
                colorController.ColorValues = Model.StateColors;
            }
            NavigationController.PushViewController(colorController, true);
        }
    }

    private void UpdateView()
    {
        UpdateWidget();
        PopulateQuickList();
    }

    //............................................................
    private void UpdateWidget()
    {
        // The preview value is reset to 0 before colours and state colours are applied.
        _widget.Value = 0;

        DashboardColors2.ApplyLedWidgetColors(_widget, Model.Colors, Scheme, CurrentTheme);

        _widget.NameLabel.Text = LogParamHelpers.GetDisplayTitle(Model, _currentLogParam);

        // Colour strings that fail to parse fall back to black, so the preview still gets one
        // colour per stored entry.
        _widget.StateColors = Model.StateColors.Select(x => DashboardColors2.ParseColor(x, Android.Graphics.Color.Black)).ToArray();
    }

    //............................................................
    string[] GetStateColor(DigitalState[] states)
    {
        // The theme's minimum and maximum LED bar colours are formatted as strings and passed with
        // the states to BuildStateLabels, whose result becomes Model.StateColors.
        var min = DashboardColors2.FormatColor(CurrentTheme.LedBarMinColor);
        var max = DashboardColors2.FormatColor(CurrentTheme.LedBarMaxColor);
        return LogParamHelpers.BuildStateLabels(states, min, max);
    }
}
