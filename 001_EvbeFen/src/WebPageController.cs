using Android.Views;
using Android.Webkit;
using EvbeFen.Android.Viewtiful;

internal class WebPageController : HudViewControllerBase
{
    protected override int LayoutId => 2131427540;

    [Bind(2131230794)]
    private View progressView { get; set; }

    [Bind(2131230996)]
    private WebView webView { get; set; }

    public string PageUrl { get; set; }

    protected override int ToolbarId => 2131230982;

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Padding keeps the progress view clear of the system bars and toolbar; the flags select
        // which insets apply.
        InsetsExtensions.SetInsetsPadding(progressView, ViewFlags.rlgelyplidgx | ViewFlags.rlgelyplidgy |
                    ViewFlags.Selectable);

        // A null PageUrl leaves the web view empty instead of loading anything.
        if (PageUrl != null)
        {
            webView.LoadUrl(PageUrl);
        }
    }
}
