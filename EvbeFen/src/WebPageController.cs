using Android.Views;
using Android.Webkit;
using EvbeFen.Android.Viewtiful;

internal class WebPageController : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.web_page_controller_screen;

    [Bind(Resource.Id.content_view)]
    private View progressView { get; set; }

    [Bind(Resource.Id.web_view)]
    private WebView webView { get; set; }

    /// <summary>
    /// Read only in ViewDidLoad, so it must be assigned before the view loads; changing it
    /// afterwards does not reload the page.
    /// </summary>
    public string PageUrl { get; set; }

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Pads the progress view for system insets on its top and bottom edges.
        InsetsExtensions.SetInsetsPadding(progressView, ViewFlags.Top | ViewFlags.Bottom |
                    ViewFlags.Selectable);

        // With no URL set, the web view stays empty.
        if (PageUrl != null)
        {
            webView.LoadUrl(PageUrl);
        }
    }
}
