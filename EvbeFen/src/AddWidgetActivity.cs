/*
 * Shows a list of dashboard instrument and button types. When one is tapped, it creates a new
 * empty widget of that type, hands it and the shared dashboard colors to the matching
 * configuration activity through that activity's static properties, and launches it. The widget is
 * also kept in ActiveWidget. When the configuration activity returns Ok, that widget is passed to
 * the DashboardActivity held in Editor and this picker finishes. Editor and Colors are static,
 * must be set before this activity starts, and are cleared only when it is really finishing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;

[Activity(Label = "Add new widget")]
class AddWidgetActivity : PresenterActivity
{
    /// <summary>
    /// Holds the widget created by the last tap, so OnActivityResult can pass that same object to
    /// Editor once the configuration screen has filled it in.
    /// </summary>
    static XmlDashboardWidget ActiveWidget;
    /// <summary>
    /// Backing store for Colors; every branch of the click handler copies it into the chosen
    /// configuration activity.
    /// </summary>
    static XmlDashboardColors ActiveColors;
    /// <summary>
    /// Items in display order; ItemClick indexes this with e.Position, so it must be the same array
    /// given to the adapter.
    /// </summary>
    QuickListItem[] InstrumentMenuItems;
    ListView InstrumentList { get; set; }
    /// <summary>
    /// Receives the finished widget in OnActivityResult and is read there without a null check, so
    /// the caller must set it before a result can arrive.
    /// </summary>
    public static DashboardActivity Editor;
    public static XmlDashboardColors Colors 
    {
        set
        {
            AddWidgetActivity.ActiveColors = value;
        }
        get
        {
            return AddWidgetActivity.ActiveColors;
        }
    }

    protected override void OnCreate(Android.OS.Bundle bundle)
    {
        base.OnCreate(bundle);
        // When the base class reports a redirected launch, no layout, handler or list is set up.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.add_new_widget);
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.add_new_widget_toolbar));
        InstrumentList = FindViewById<ListView>(Resource.Id.instruments_listview);
        InstrumentList.ItemClick += (o, e) =>
        {
            // The item's Tag is compared exactly with the case labels. A tag that matches none
            // falls through the switch and nothing is launched, and a non-string tag becomes null
            // here and does the same. The case strings must stay in step with the titles added to
            // the list below.
            string whichinstrument = InstrumentMenuItems[e.Position].Tag as string;
            switch (whichinstrument)
            {
                // Every case keeps the same order: create the widget, set the config activity's
                // colors and widget statics, record it in ActiveWidget, then launch. The statics
                // are set first so the new activity finds them when it starts.
                case "Analogue meter with bars surrounding it (Ring algorithm)":
                    {
                        XmlDashboardBarInstrument widget = new XmlDashboardBarInstrument();
                        BarWidgetConfigActivity.SharedColors = Colors;
                        BarWidgetConfigActivity.SharedInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(BarWidgetConfigActivity));
                        break;
                    }

                // This entry creates the vertical bar type but shares the config activity used by
                // the ring bar meter.
                case "Horizontal analogue bar meter (horizontal multi bar)":
                    {
                        XmlDashboardVerticalBarInstrument widget = new XmlDashboardVerticalBarInstrument();
                        BarWidgetConfigActivity.SharedColors = Colors;
                        BarWidgetConfigActivity.SharedInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(BarWidgetConfigActivity));
                        break;
                    }

                case "Analogue meter (gauge)":
                    {
                        XmlDashboardGaugeInstrument widget = new XmlDashboardGaugeInstrument();
                        GaugeWidgetConfigActivity.DashboardColors = Colors;
                        GaugeWidgetConfigActivity.GaugeInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(GaugeWidgetConfigActivity));
                        break;
                    }


                // The chart widget goes to its own config activity, with colors passed the same
                // way as the other cases.
                case "Graphical instruments (chart)":
                    {
                        XmlDashboardChartInstrument widget = new XmlDashboardChartInstrument();
                        ChartWidgetConfigActivity.DashboardColors = Colors;
                        ChartWidgetConfigActivity.ChartInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(ChartWidgetConfigActivity));
                        break;
                    }

                // The text instrument is configured by the generic WidgetConfigActivity, which
                // takes its colors through DefaultColors.
                case "Text instrument":
                    {
                        EvbeFen.XmlFiles.XmlDashboardTextInstrument widget = new EvbeFen.XmlFiles.XmlDashboardTextInstrument();
                        WidgetConfigActivity.DefaultColors = Colors;
                        WidgetConfigActivity.TextInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(WidgetConfigActivity));
                        break;
                    }

                case "Digital text instrument":
                    {
                        EvbeFen.XmlFiles.XmlDashboardTextDigInstrument widget = new EvbeFen.XmlFiles.XmlDashboardTextDigInstrument();
                        DigitalTextWidgetConfigActivity.SharedColors = Colors;
                        DigitalTextWidgetConfigActivity.Widget = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(DigitalTextWidgetConfigActivity));
                        break;
                    }

                case "LED instrument":
                    {
                        EvbeFen.XmlFiles.XmlDashboardLedInstrument widget = new EvbeFen.XmlFiles.XmlDashboardLedInstrument();
                        LedWidgetConfigActivity.SharedColors = Colors;
                        LedWidgetConfigActivity.SharedLedInstrument = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(LedWidgetConfigActivity));
                        break;
                    }

                case "Start/stop button":
                    {
                        EvbeFen.XmlFiles.XmlDashboardStartStopButtonWidget widget = new EvbeFen.XmlFiles.XmlDashboardStartStopButtonWidget();
                        StartStopButtonWidgetConfigActivity.DashboardColors = Colors;
                        StartStopButtonWidgetConfigActivity.StartStopButtonWidget = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(StartStopButtonWidgetConfigActivity));
                        break;
                    }

                case "Add mark button":
                    {
                        EvbeFen.XmlFiles.XmlDashboardAddMarkButtonWidget widget = new EvbeFen.XmlFiles.XmlDashboardAddMarkButtonWidget();
                        MarkButtonWidgetConfigActivity.DashboardColors = Colors;
                        MarkButtonWidgetConfigActivity.AddMarkButtonWidget = widget;
                        ActiveWidget = widget;
                        launchInstrumentActivity(typeof(MarkButtonWidgetConfigActivity));
                        break;
                    }

            }
        };

        // Two headers split the list: seven instruments after the first and two buttons after the
        // second. The headers therefore sit at positions 0 and 8, and position 9 is the start/stop
        // button.
        List<QuickListItem> instrumentMenuItems = new List<QuickListItem>();
        instrumentMenuItems.Add(new QuickListHeader("DASHBOARD INSTRUMENTS"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.text_icon, "Text instrument", "Text instrument (supports logging)"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.dig_text_icon, "Digital text instrument", "Text instrument (does not support logging)"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.gauge_icon, "Analogue meter (gauge)", "Gauge instrument, similar to a speedo or rev counter"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.bar_icon, "Analogue meter with bars surrounding it (Ring algorithm)", "Bar instrument meter with bars surrounding the circle"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.vertical_bar_icon, "Horizontal analogue bar meter (horizontal multi bar)", "Text instrument displaying horizontal analogue bars"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.chart_icon, "Graphical instruments (chart)", "Chart instrument with up to 4 datasources"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.led_icon, "LED instrument", "LED instrument"));
        instrumentMenuItems.Add(new QuickListHeader("BUTTONS"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.start_stop_icon, "Start/stop button", "Button to start/stop capture/logging"));
        instrumentMenuItems.Add(new QuickListImageTextLarge(Resource.Drawable.mark_graph_icon, "Add mark button", "Button to add marks on a chart"));

        InstrumentMenuItems = instrumentMenuItems.ToArray();

        // The adapter and the click handler share InstrumentMenuItems, so list positions map
        // straight onto array indexes.
        InstrumentList.Adapter = new QuickListAdapter(this, InstrumentMenuItems);
    }

    /// <summary>
    /// Starts the given configuration activity with a boolean extra set to true, under a key read
    /// from ResourceText, using request code 0. OnActivityResult ignores the request code, so all
    /// launches share it.
    /// </summary>
    void launchInstrumentActivity(Type type)
    {
        Intent notintent = new Intent(this, type);
        notintent.PutExtra(ResourceText.GetString(853939), true);
        StartActivityOnce(notintent, 0);
    }

    protected override void OnDestroy()
    {
        // IsFinishing is false when Android destroys the activity only to recreate it, as on
        // rotation, so the statics survive that. They are cleared only when the picker really
        // closes, which drops the references to the editor, widget and colors.
        if (IsFinishing)
        {
            ActiveWidget = null;
            Colors = null;
            Editor = null;
        }
        base.OnDestroy();
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        // Only Ok acts: the configured widget goes to the editor and the picker closes. Any other
        // result, such as a cancelled configuration, leaves the picker open with ActiveWidget
        // still set until another tap replaces it.
        switch(resultCode)
        {
            case Result.Ok:
                {
                    // UpdateWidget runs before Finish, so the editor has the widget before this
                    // activity's OnDestroy clears ActiveWidget and Editor.
                    Editor.UpdateWidget(ActiveWidget);
                    Finish();
                    break;
                }
        }

    }
}
