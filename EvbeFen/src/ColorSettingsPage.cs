/*
 * Shows a settings page with a centred calibration-map button and a two-row list, and opens a
 * colour scheme screen when a row tagged with the core dummy tag is tapped. The base class runs a
 * refresh timer from RefreshIntervalMs, and its tick reaches OnRefresh, which flips the button's
 * Enabled state. The tint list built in UpdateButtonState then shows the matching colour. Theme3
 * must be set before ViewDidLoad, because UpdateButtonState reads its colours there.
 */
using System;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo;

class ColorSettingsPage : SettingsPageBase
{
    private QuickListItem[] quickListItems;
    private DashboardButtonWidgetView equalStretchMapButtonWidget;

    /// <summary>
    /// Opts into the base refresh timer; the base default of -1 leaves it off.
    /// </summary>
    protected override int RefreshIntervalMs => 1500;

    ///<summary>
    ///Gets or sets the widget that supplies the colors.
    ///</summary>
    ///<value>The widget that supplies the colors.</value>
    public DashboardAddMarkButtonWidget Theme3 { get; set; }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        var buttonWidgetSize = ToPixels(90);

        equalStretchMapButtonWidget = new DashboardButtonWidgetView(Activity)
        {
            LayoutParameters = new Android.Widget.FrameLayout.LayoutParams(buttonWidgetSize, buttonWidgetSize)
            {
                Gravity = Android.Views.GravityFlags.Center
            },
            Text = Epf.App.TextResources.Map_CalibrationMap,
        };

        ButtonContainer.AddView(equalStretchMapButtonWidget);

        // Hook for 'selected'
        ItemList.ItemClick += OnPanelSelected;

        RefreshPanel();

        UpdateButtonState();
    }

    protected override void OnRefresh()
    {
        RefreshList();
    }

    private void RefreshPanel()
    {
        // Setup panel list as blank
        quickListItems = new QuickListItem[]
        {
            new QuickListSpacer(),
            new QuickListText(Epf.App.TextResources.Time_Date, "")
        };
        // OnPanelSelected indexes quickListItems by the clicked position, so the adapter is built
        // on this same array to keep positions aligned.
        ItemList.Adapter = new QuickListAdapter(Activity, quickListItems);
    }

    private void OnPanelSelected(object sender, AdapterView.ItemClickEventArgs e)
    {
        var tag = (string)quickListItems[e.Position].Tag;
        // Only a row whose tag equals the dummy tag text opens the scheme screen; any other row
        // does nothing.
        if (tag == App.Core.CoreDummyTagText)
        {
            var screen = new ColorSchemeController()
            {
                Settings = Scheme,
                Colors = Theme3.Colors
            };

            NavigationController.PushViewController(screen, true);
        }
    }

    private void UpdateButtonState()
    {
        // ColorStateList uses the first state set the view matches, and colors pairs with states
        // by index: enabled gets the enabled colour, and anything not enabled gets the disabled
        // one.
        int[][] states =
        {
            new[] {Android.Resource.Attribute.StateEnabled},
            new[] {-Android.Resource.Attribute.StateEnabled}
        };

        var disabled = DashboardColors2.ParseColor(Theme3.Colors.DisabledColor, ColorDefaults.Disabled);
        var enabled = DashboardColors2.ParseColor(Theme3.Colors.EnabledColor, ColorDefaults.Enabled);

        var colors = new[]
        {
            (int)enabled,
            (int)disabled,
        };

        equalStretchMapButtonWidget.BackgroundTintList = new Android.Content.Res.ColorStateList(states, colors);

        // The comparison is strictly greater, so Lollipop itself keeps the widget's default text
        // colour.
        if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.Lollipop)
        {
            equalStretchMapButtonWidget.TextColor = Android.Graphics.Color.White;
        }
    }

    private void RefreshList()
    {
        // Each call inverts the state, so the button alternates between the two tint colours.
        equalStretchMapButtonWidget.Enabled = !equalStretchMapButtonWidget.Enabled;
    }
}
