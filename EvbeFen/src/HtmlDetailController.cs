/*
 * Shows an HTML string as styled text on a screen with an OK button that returns to the previous
 * screen. The caller must set HtmlContent before the view loads, because ViewDidLoad converts it
 * to spans only once and puts them into the label. Clicking OK pops this controller off the
 * navigation stack.
 */
using System;

using Android.App;
using Android.Text;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class HtmlDetailController : HudViewControllerBase
{
    #region Initialization

    protected override int LayoutId
    {
        get { return Resource.Layout.html_detail_controller_screen; }
    }

    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }

    [Bind(Resource.Id.content_view)]
    Android.Views.View Tabletop { get; set; }

    [Bind(Resource.Id.about_label)]
    TextView DisclaimerText { get; set; }

    [Bind(Resource.Id.disclaimer_ok_button)]
    Button DisclaimerOkButton { get; set; }

    public string HtmlContent { get; set; }

    #endregion

    #region UI Binding

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(Tabletop, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        // Set the HTML text
        ISpanned text;
        // From API level 24 (N), the call takes a mode flag, and ModeLegacy keeps the block
        // spacing of the older overload used on earlier versions.
        if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
        {
            text = Html.FromHtml(HtmlContent, FromHtmlOptions.ModeLegacy);
        }
        else
        {
            text = Html.FromHtml(HtmlContent);
        }

        DisclaimerText.SetText(text, TextView.BufferType.Spannable);

        // Handle the OK button
        DisclaimerOkButton.Click += OnDisclaimerOk;
    }

    void OnDisclaimerOk(object sender, EventArgs e)
    {
        NavigationController.PopViewController(true);
    }

    #endregion
}
