/*
 * Shows a web page in a WebView, taking the URL and screen title from the WebUrl and WebTitle
 * intent extras.
 */
using Android.App;
using Android.OS;
using Android.Views;
using DrareTo.Droid;

[Activity]
class WebViewActivity : PresenterActivity
{
    Android.Webkit.WebView webview;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // A redirected launch skips the rest of setup, so no layout is loaded.
        if (IsLaunchRedirected)
        {
            return;
        }

        SetContentView(Resource.Layout.WebViewLayout);
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar));
        webview = this.FindViewById<Android.Webkit.WebView>(Resource.Id.webview);
        var weburl = Intent.GetStringExtra("WebUrl");
        Title = Intent.GetStringExtra("WebTitle");
        // Without a WebUrl extra, the WebView stays blank.
        if (weburl != null)
        {
            webview.LoadUrl(weburl);
        }
    }
}
