using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using DrareTo;
using DrareTo.Droid;

using Color = Android.Graphics.Color;
using FrameLayout = Android.Widget.FrameLayout;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Configure widget")]
internal class StartStopButtonWidgetConfigActivity : InputDialogActivity
{
    const int REQUEST_COLOURS = 0;
    const int DELAY = 1500;
    ListView _listView;

    /// <summary>
    /// The preview state currently shown: 0 idle, 1 running, 2 disabled.
    /// </summary>
    int _colourStep;

    QuickListItem[] _items;

    /// <summary>
    /// An example of the widget.
    /// </summary>
    DashboardButtonWidgetView _widget;

    /// <summary>
    /// The dashboard colours.
    /// </summary>
    public static XmlDashboardColors DashboardColors { get; set; }

    /// <summary>
    /// The dashboard widget.
    /// </summary>
    public static XmlDashboardStartStopButtonWidget StartStopButtonWidget { get; set; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // After a redirected launch no layout is set, so none of the views below exist.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.DashboardConfigWidget);

        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

        _listView = FindViewById<ListView>(Resource.Id.lstPickers);

        var size = DpToPixels(90);

        _widget = new DashboardButtonWidgetView(this)
        {
            LayoutParameters = new FrameLayout.LayoutParams(size, size)
            {
                Gravity = GravityFlags.Center
            }
        };

        // The white text colour is only set on versions after Lollipop.
        if (Build.VERSION.SdkInt > BuildVersionCodes.Lollipop)
        {
            _widget.TextColor = Color.White;
        }
        FindViewById<FrameLayout>(Resource.Id.example_widget).AddView(_widget);

        GenerateQuickList();
        SetColours();
        AddListeners();

        // The cycle starts only on a fresh start, so a recreated activity does not call
        // StartCountdown here.
        if (IsFreshStart)
            StartCountdown(DELAY);
    }

    protected override void OnDestroy()
    {
        // The static colour settings are cleared only when the activity is really finishing, so a
        // rotation or other recreation keeps them.
        if (IsFinishing)
        {
            CancelCountdown();
            DashboardColors = null;
            StartStopButtonWidget = null;
        }

        base.OnDestroy();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
        // Any other result leaves the preview as it was.
        if (requestCode == REQUEST_COLOURS && resultCode == Result.Ok)
        {
            // This is what to do when we get back from the Colurs Activity
            SetColours();
        }
    }

    protected override void OnCountdownFinished()
    {
        // Each tick re-arms the countdown, so the preview keeps cycling every DELAY ms until the
        // countdown is cancelled.
        NextColourStep();
        StartCountdown(DELAY);
    }

    /// <summary>
    /// Watches for list item selections.
    /// </summary>
    void AddListeners()
    {
        _listView.ItemClick += ListViewOnItemClick;
    }

    /// <summary>
    /// Generates the quick list of colour options.
    /// </summary>
    void GenerateQuickList()
    {
        var items = new List<QuickListItem>();

        items.Add(new QuickListSpacer());
        items.Add(new QuickListText(Static.DwTextDashboardColours, Static.DwDashboardColoursTag));
        _items = items.ToArray();

        _listView.Adapter = new QuickListAdapter(this, _items);
    }

    /// <summary>
    /// Opens the colour list when the colours item is selected.
    /// </summary>
    /// <param name="sender">The object that threw the event.</param>
    /// <param name="e">The event arguments.</param>
    void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Rows without a tag, such as the spacer, have nothing to open.
        var tag = (string)_items[e.Position].Tag;

        if (tag == null)
        {
            return;
        }

        if (tag == Static.DwDashboardColoursTag)
        {
            // The colour list edits the same settings objects through its static properties, so
            // returning with Ok only needs a redraw.
            StartStopButtonColourListActivity.DashboardColors = DashboardColors;
            StartStopButtonColourListActivity.StartStopButtonColors = StartStopButtonWidget.Colors;

            StartActivityOnce(typeof (StartStopButtonColourListActivity), REQUEST_COLOURS);
        }
    }

    /// <summary>
    /// Moves the preview on to its next state.
    /// </summary>
    void NextColourStep()
    {
        // Cycles 0, 1, 2, 0: idle, running, disabled.
        _colourStep = (_colourStep + 1) % 3;
        SetColours();
    }

    /// <summary>
    /// Applies the widget colours and shows the current preview state.
    /// </summary>
    void SetColours()
    {
        // Each colour is passed through ClampColour with a theme colour, so the preview tints come
        // from the clamped values, not the raw hex settings.
        var start = HexColorConverter.ClampColour(StartStopButtonWidget.Colors.StartColor, ThemeColors.ShadowColor);
        var stop = HexColorConverter.ClampColour(StartStopButtonWidget.Colors.StopColor, ThemeColors.OverlayColor);
        var neutral = HexColorConverter.ClampColour(StartStopButtonWidget.Colors.DisabledColor, ThemeColors.DividerColor);

        var myList = new[]
        {
            new [] {Android.Resource.Attribute.StateEnabled, -Android.Resource.Attribute.StateActivated},
            new [] {Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StateActivated},
            new [] {-Android.Resource.Attribute.StateEnabled}
        };

        // Colours pair by index with the state sets above: start when idle, stop when running,
        // neutral when disabled.
        var myIntColor = new[] { (int)start, (int)stop, (int)neutral };
        _widget.BackgroundTintList = new ColorStateList(myList, myIntColor);

        switch (_colourStep)
        {
            case 0:
                _widget.Activated = false;
                _widget.Enabled = true;
                _widget.Text = Static.DwStrDarkMode;
                break;

            case 1:
                _widget.Activated = true;
                _widget.Enabled = true;
                _widget.Text = ResourceText.GetString(860283);
                break;

            case 2:
                _widget.Activated = false;
                _widget.Enabled = false;
                _widget.Text = Static.DwStrDarkMode;
                break;
        }
    }

    /// <summary>
    /// Converts a density independent pixel to an actual size in pixels.
    /// </summary>
    /// <param name="val">The size, in dp, to convert.</param>
    /// <returns>The size, in pixels.</returns>
    int DpToPixels(float val)
    {
        // ScaledDensity follows the user's font size setting, so the preview button grows with
        // larger text.
        var density = Resources.DisplayMetrics.ScaledDensity;
        // Adding 0.5 before the cast rounds to the nearest pixel: 90 dp at a scaled density of
        // 2.625 gives 236.75, then 236.
        return (int)(val * density + 0.5f);
    }
}
