/*
 * Shows a screen whose label displays HTML-formatted text built from several string-table entries.
 * Init sets the title; ViewDidLoad then pads the content view for insets and gives the label the
 * spanned text that BuildAboutText returns.
 */
using System.Text;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class AboutScreen : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.about_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    private View LowerLayout { get; set; }

    [Bind(Resource.Id.about_label)]
    private TextView AboutLabel { get; set; }

    public override void Init()
    {
        base.Init();
        Title = StringTable.GetString(90634);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(LowerLayout, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        ISpanned message = BuildAboutText();
        // The Spannable buffer type lets the label keep the spans that the HTML parse produced.
        AboutLabel.SetText(message, TextView.BufferType.Spannable);
    }

    private ISpanned BuildAboutText()
    {
        ISpanned message;

        var sb = new StringBuilder();

        // The entries are joined with no separator, so any spacing or markup between them has to
        // come from the strings themselves.
        sb.Append(StringTable.GetString(90371));
        sb.Append(StringTable.GetString(90736));
        sb.Append(StringTable.GetString(90407));
        sb.Append(StringTable.GetString(90154));
        sb.Append(StringTable.GetString(90140));
        sb.Append(StringTable.GetString(90239));
        sb.Append(StringTable.GetString(90826));

        // On API 24 and later the overload that takes flags is called with legacy mode, which
        // matches how the older one-argument overload parses on earlier versions.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
        {
            message = Html.FromHtml(sb.ToString(), FromHtmlOptions.ModeLegacy);
        }
        else
        {
            message = Html.FromHtml(sb.ToString());
        }

        return message;
    }
}
