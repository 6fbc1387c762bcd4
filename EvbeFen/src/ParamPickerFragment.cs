/*
 * Shows a checkable list of ECU log parameters, narrowed by Filter, and reports the one the user
 * taps. When the view loads, LoadChoices gathers the parameters of each block from the settings,
 * keeps those that pass MatchesFilter, sorts them by name and finds the row for SelectedParam.
 * SetupList then binds that array to the list and checks the row. A tap replaces SelectedParam and
 * raises ParamSelected.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using EvbeFen.Logging;
using DrareTo.Droid;

internal class ParamPickerFragment : HudViewControllerBase
{
    public enum ParamFilter
    {
        All,
        Analog,
        Digital
    }

    /// <summary>
    /// Shared by the adapter and OnItemClick, so a row position indexes straight into this array.
    /// </summary>
    private ParamChoice[] choices;
    /// <summary>
    /// Stays -1 when SelectedParam is null or matches no loaded choice.
    /// </summary>
    private int selectedIndex;

    [Bind(Resource.Id.sensor_list)]
    private Android.Widget.ListView ParamList { get; set; }

    public ParamPickerFragment.ParamFilter Filter { get; set; }
    public ParamReference SelectedParam { get; set; }

    public event EventHandler<ParamReference> ParamSelected;

    protected override int LayoutId
    {
        get { return Resource.Layout.activity_sensor_selector; }
    }

    protected override int ToolbarId
    {
        get { return Resource.Id.toolbar; }
    }

    /// <summary>
    /// Only called after LoadChoices has checked that SelectedParam is not null.
    /// </summary>
    private bool IsSelected(ParamChoice choice)
    {
        return this.SelectedParam.MatchesLogParam(choice.Param);
    }

    public override void Init()
    {
        base.Init();
        this.Title = StringTable.GetString(126050);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(this.ParamList, ViewFlags.Horizontal | ViewFlags.Bottom | ViewFlags.Selectable);
        // Must run before SetupList, which reads choices and selectedIndex.
        this.LoadChoices();
        this.SetupList();
    }

    private void LoadChoices()
    {
        List<Tuple<LogParam, EcuInfo2>> matches = new List<Tuple<LogParam, EcuInfo2>>();
        foreach (ParamBlock block in SettingsManager.Instance.GetEcuLogSelections())
        {
            LogParam[] parameters = block.Parameters;
            foreach (LogParam param in parameters)
            {
                if (this.MatchesFilter(param))
                    matches.Add(new Tuple<LogParam, EcuInfo2>(
                        param,
                        block.Header));
            }
        }

        // Ordinal comparison is case-sensitive, so a name such as "Zeta" sorts before "alpha".
        matches.Sort((first, second) =>
            string.Compare(first.Item1.Name,
                second.Item1.Name, StringComparison.Ordinal));

        var choiceList = new List<ParamChoice>();
        foreach (var match in matches)
            choiceList.Add(new ParamChoice{
                Ecu = match.Item2,
                Param = match.Item1
            });

        this.choices = choiceList.ToArray();

        if (this.SelectedParam != null)
            this.selectedIndex = Array.FindIndex(this.choices, this.IsSelected);
        else
            this.selectedIndex = -1;
    }

    private void SetupList()
    {
        this.ParamList.Adapter = new ParameterListAdapter(
            this.Activity, this.choices, Resource.Layout.activity_sensor_selector_item);
        if (this.selectedIndex != -1)
            this.ParamList.SetItemChecked(this.selectedIndex, true);
        this.ParamList.ItemClick += this.OnItemClick;
    }

    private void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // Valid because the adapter was built from this same array.
        var choice = this.choices[e.Position];
        this.SelectedParam = new ParamReference(choice.Param);

        // Copying the delegate first keeps the null check and the call on the same value.
        var handler = this.ParamSelected;
        if (handler != null)
            handler(this, this.SelectedParam);
    }

    private bool MatchesFilter(LogParam param)
    {
        switch (this.Filter)
        {
            case ParamFilter.All:
                return true;
            case ParamFilter.Analog:
                return param is AnalogLogParam;
            case ParamFilter.Digital:
                return param is DigitalLogParam;
            default:
                // Any value outside the three listed filters throws instead of being treated as a
                // match.
                throw new Exception(StringTable.GetString(126104));
        }
    }
}
