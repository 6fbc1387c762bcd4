#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Logging;
using EvbeFen.WebApi;
using EvbeFen.XmlFiles;
using DrareTo;

[Activity (Label = "Configure widget")]
class ChartWidgetConfigActivity : InputDialogActivity
{
    /// <summary>
    /// These request codes tell the results apart in OnActivityResult.
    /// </summary>
    const int ChannelsRequest = 0;
    const int ColoursRequest = 1;
    QuickListItem[] listItems;
    ListView listView;
    DrareTo.DashboardChartWidgetView chartView;
    LogMessage[] logParamSelections;
    LogParam[] logParams;

    public static XmlDashboardColors DashboardColors { get; set; }

    public static XmlDashboardChartInstrument ChartInstrument { get; set; }

    protected override void OnCreate (Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate (savedInstanceState);

        // Returning early here means ChartInstrument is never read on a redirected launch.
        if (IsLaunchRedirected)
            return;

        SetContentView (Resource.Layout.Widget);

        // Gettting the toolbar.
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));

        listView = FindViewById<ListView>(Resource.Id.main_list_view);

        // Creating the chart widget.
        chartView = new DashboardChartWidgetView(this) { 
            LayoutParameters = new Android.Views.ViewGroup.LayoutParams(-1, -1), 
            FreezeOnTap = false
        };
        FindViewById<FrameLayout>(Resource.Id.chartFrame).AddView(chartView);

        // Getting dashboard settings.
        logParamSelections = LoggingPreferencesManager.Instance.GetLogParamSelections();
        // logParams must be resolved before UpdateChart runs, because the title and display ranges
        // are taken from it.
        logParams = DashboardParamHelpers.ResolveLogParams(logParamSelections, ChartInstrument.ParamRefs, LoggingPreferencesManager.Instance.Settings.Units);

        this.BuildList();
        this.UpdateChart();

        listView.ItemClick += OnItemClick;
    }

    protected override void OnDestroy ()
    {
        // The static settings are cleared only when the activity is really closing, so they
        // survive a recreation such as a rotation.
        if (IsFinishing)
        {
            DashboardColors = null;
            ChartInstrument = null;
        }

        base.OnDestroy ();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        switch (requestCode)
        {
            // The channel list is resolved again whatever the result code, because
            // ChannelsActivity was given this same ChartInstrument object and may have changed it.
            case ChannelsRequest:

                // Creating the channel names.
                logParams = DashboardParamHelpers.ResolveLogParams(logParamSelections, ChartInstrument.ParamRefs, LoggingPreferencesManager.Instance.Settings.Units);

                // Updating the list view.
                RefreshInterface ();

                break;
                
            case ColoursRequest:

                // Colour changes only affect the chart, so the list is not rebuilt.
                if (resultCode == Android.App.Result.Ok)
                {
                    // Updating the chart.
                    UpdateChart ();
                }

                break;
        }
    }

    /// <summary>Creates the list interface.</summary>
    void BuildList()
    {
        var cmp = new List<QuickListItem>();

        cmp.Add(new QuickListSpacer());

        // The channels.
        var channelCount = ChartInstrument.Channels.Length;
        // Zero channels are shown as "None" rather than "0 channels".
        var channelString = channelCount == 0 ? "None" : string.Format("{0} channels", channelCount);
        cmp.Add(new QuickListNameValue ("Channels", channelString, "Channels"));

        cmp.Add(new QuickListHeader("Settings"));

        // The name.
        var name = ChartInstrument.Title ?? "<None>";
        cmp.Add(new QuickListNameValue ("Name", name, "Name"));

        // The lower bound.
        var minString = ChartInstrument.Min == null ? "<None>" : ChartInstrument.Min.ToString();
        cmp.Add(new QuickListNameValue ("Lower bound", minString, "lower"));            

        // The upper bound.
        var maxString = ChartInstrument.Max == null ? "<None>" : ChartInstrument.Max.ToString();
        cmp.Add(new QuickListNameValue ("Upper bound", maxString, "upper"));

        // The time span.
        var timeString = string.Format("{0} seconds", ChartInstrument.TimeSpan);
        cmp.Add(new QuickListNameValue ("Time span", timeString, "timespan"));

        // The line thickness.
        var lineString = GetThicknessName (ChartInstrument.LineThickness);
        cmp.Add(new QuickListNameValue ("Line thickness", lineString, "thickness"));

        // The colours.
        cmp.Add(new QuickListText("Colours", "colors"));
        listItems = cmp.ToArray();

        // Adding the adapter.
        listView.Adapter = new QuickListAdapter(this, listItems);
    }

    /// <summary>Called when a list item is clicked.</summary>
    void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Tags are compared case-sensitively, so each tag set in BuildList must match a case below
        // exactly.
        var tag = (string)listItems[e.Position].Tag;

        switch (tag)
        {
            case "Name":
                this.ShowTextInputDialog ("Chart name", ChartInstrument.Title, this.OnTitleChanged);
                break;

            case "lower":
                this.ShowNumberInputDialog ("Lower bound", ChartInstrument.Min, this.OnMinChanged);
                break;

            case "upper":
                this.ShowNumberInputDialog ("Upper bound", ChartInstrument.Max, this.OnMaxChanged);
                break;

            case "timespan":
                this.ShowTimeSpanSelector();
                break;

            case "thickness":
                this.ShowLineThicknessSelector();
                break;

            case "Channels":

                // The instrument is handed over through a static property, which must be set
                // before the activity starts.
                ChannelsActivity.Instrument = ChartInstrument;

                StartActivityOnce(typeof(ChannelsActivity), ChannelsRequest);
                break;

            case "colors":
                
                // The colour screen receives the same colour objects, so its edits apply to
                // ChartInstrument.Colors.
                ColourSelectionActivity.DashboardColors = DashboardColors;
                ColourSelectionActivity.DashboardChartColors = ChartInstrument.Colors;

                StartActivityOnce(typeof(ColourSelectionActivity), ColoursRequest);
                break;
        }
    }

    /// <summary>Updates the chart and rebuilds the list interface.</summary>
    void RefreshInterface()
    {
        // Updating the chart.
        this.UpdateChart ();

        // Building the list.
        BuildList ();
    }

    /// <summary>Updates the graph with the latest chart settings.</summary>
    void UpdateChart()
    {
        // Getting the display ranges of the channels.
        var values = DashboardParamHelpers.ToDisplayRanges (logParams);

        // Calculating the bounds of the display ranges.
        var minimum = values.Length > 0 ? values.Min (range => range.Minimum) : 0f;
        var maximum = values.Length > 0 ? values.Max (range => range.Maximum) : 100f;

        // Setting the widget's colors.
        chartView.Colors = DashboardParamHelpers.MergeChartColors (DashboardColors, ChartInstrument.Colors);
        chartView.NameLabel.Text = DashboardParamHelpers.GetInstrumentTitle (ChartInstrument, logParams);
        // NaN is passed when no bound is set.
        chartView.Min = ChartInstrument.Min ?? float.NaN;
        chartView.Max = ChartInstrument.Max ?? float.NaN;
        chartView.TimeSpanX = TimeSpan.FromSeconds(ChartInstrument.TimeSpan);
        chartView.LineThickness = ChartInstrument.LineThickness;

        // Clearing previously added channels.
        chartView.ClearChannels();

        // Channels.
        var channels = ChartInstrument.Channels;

        // Adding channels.
        for (int channelIndex = 0; channelIndex < channels.Length; channelIndex++)
        {
            // Getting the channel.
            var channel = channels[channelIndex];

            // Adding the channel.
            chartView.AddChannel(HexColorConverter.ToColor(channel.Color, ThemeColors.HighlightColor));
        }

        // Setting the bounds of the widget.
        var lower = ChartInstrument.Min ?? minimum;
        var upper = ChartInstrument.Max ?? maximum;
        // Centring the wave between the bounds makes the preview touch both of them, e.g. lower 0
        // and upper 100 give a mean of 50 and an amplitude of 50.
        var mean = (upper + lower) / 2;
        var amplitude = upper - mean;

        var phase = 0.0;
        var angle = 0.0;

        // Clearing previously plotted values.
        chartView.ClearValues();

        // Adding plottable values.
        for (int channelIndex = 0; channelIndex < ChartInstrument.Channels.Length; channelIndex++)
        {
            // Shifting the wave of each channel.
            phase = 2 * Math.PI / 10 * channelIndex;

            // The 100 steps cover one full sine period across the whole time span, e.g. a 10
            // second span places samples 0.1 seconds apart.
            for (int step = 0; step < 100; ++step)
            {
                // Getting the next value from the sin wave.
                angle = 2 * Math.PI * step / 100.0 + phase;
                var value = (float)(mean + amplitude * Math.Sin(angle));

                // Graphing the time.
                var time = TimeSpan.FromSeconds(ChartInstrument.TimeSpan * step / 100.0);

                // Updating the values.
                chartView.UpdateValue(channelIndex, new Reading { Value = value }, time);
            }
        }
    }

    /// <summary>Shows a time span selector to the user.</summary>
    void ShowTimeSpanSelector()
    {
        // Possible times spans.
        var timeSpans = new[] { 5, 10, 15, 20, 25, 30 };
        var timeSpanStrings = timeSpans.Select(seconds => string.Format("{0} seconds", seconds)).ToArray();
        // The preselected index assumes the time span is a multiple of 5 from 5 to 30, e.g. 15
        // seconds gives (15 / 5) - 1 = 2. Any other value gives an index that does not match an
        // entry in timeSpans.
        var selectedTimeSpan = (ChartInstrument.TimeSpan / 5) - 1;

        // Building the alert.
        new AlertDialog.Builder(this)
            .SetTitle("Choose a time span")
            .SetSingleChoiceItems(timeSpanStrings, selectedTimeSpan, delegate (object sender, DialogClickEventArgs e)
            {
                // Setting the new time span.
                ChartInstrument.TimeSpan = timeSpans[e.Which];

                // Updating the list interface.
                this.RefreshInterface();

                ((AlertDialog)sender).Dismiss();
            })
            .SetNegativeButton("Cancel", delegate { })
            .Create().Show();
    }

    /// <summary>Shows a line thickness selector to the user.</summary>
    void ShowLineThicknessSelector()
    {
        // Possible line thicknesses.
        var thicknesses = new[] { 2, 4, 6 };
        var thicknessStrings = thicknesses.Select(thickness => GetThicknessName(thickness)).ToArray();
        // The preselected index assumes a thickness of 2, 4 or 6, e.g. 4 gives (4 / 2) - 1 = 1.
        // Any other value gives an index that does not match an entry in thicknesses.
        var selectedThickness = (ChartInstrument.LineThickness / 2) - 1;

        // Building the alert.
        new AlertDialog.Builder(this)
            .SetTitle("Choose a line thickness")
            .SetSingleChoiceItems(thicknessStrings, selectedThickness, delegate (object sender, DialogClickEventArgs e)
            {
                // Setting the new line thickness.
                ChartInstrument.LineThickness = thicknesses[e.Which];

                // Updating the list interface.
                this.RefreshInterface();

                ((AlertDialog)sender).Dismiss();
            })
            .SetNegativeButton("Cancel", delegate { })
            .Create().Show();
    }

    /// <summary>Gets the string for a given thickness.</summary>
    static string GetThicknessName(int thickness) 
    {
        switch (thickness)
        {
            case 2: return "Thin";
            case 4: return "Medium";
            case 6: return "Thick";
            // Any thickness other than 2, 4 or 6 is labelled "Default".
            default: return "Default";
        }
    }

    /// <summary>Called when the title is changed.</summary>
    void OnTitleChanged(string title)
    {
        // Updating the settings.
        ChartInstrument.Title = title;

        // Updating the list interface.
        RefreshInterface();
    }


    void OnMinChanged(float? min)
    {
        ChartInstrument.Min = min;

        // Updating the list interface.
        RefreshInterface();
    }

    void OnMaxChanged(float? max)
    {
        ChartInstrument.Max = max;

        // Updating the list interface.
        RefreshInterface();
    }
}
