/*
 * Base for list screens that switch one layout between three exclusive states: the result list,
 * the progress panel with a status line, or a title message. ShowStatus, SetTitleText and
 * ResetLoadingView each set every affected view, so only one state shows at a time. SaveViewState
 * copies visibility and text into fields and RestoreViewState writes them back, so saving must
 * come first.
 */
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal abstract class ScreenBase : HudViewControllerBase
{
    [Bind(Resource.Id.empty_text_view_2)]
    protected TextView TitleText { get; set; }

    [Bind(Resource.Id.item_list)]
    protected ListView ResultList { get; set; }

    [Bind(Resource.Id.list_progress_panel)]
    protected LinearLayout ProgressPanel { get; set; }

    [Bind(Resource.Id.list_status_text)]
    protected TextView StatusText { get; set; }

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    /// <summary>
    /// Starts in the same state ResetLoadingView produces: list shown, title and progress hidden,
    /// status empty, with inset padding applied to the list.
    /// </summary>
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        StatusText.Text = string.Empty;
        TitleText.Visibility = Android.Views.ViewStates.Invisible;
        ResultList.Visibility = Android.Views.ViewStates.Visible;
        InsetsExtensions.SetInsetsPadding(ResultList, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);
        ProgressPanel.Visibility = Android.Views.ViewStates.Invisible;
    }

    /// <summary>
    /// Snapshot fields filled by SaveViewState; until it first runs they hold false and null, so
    /// restoring earlier would hide every view.
    /// </summary>
    bool mResultListVisible;
    bool mTitleTextVisible;
    string mTitleTextSavedText;
    bool mProgressPanelVisible;
    string mStatusTextSavedText;

    public override void SaveViewState()
    {
        base.SaveViewState();

        mResultListVisible = ResultList.Visibility == Android.Views.ViewStates.Visible;
        mTitleTextVisible = TitleText.Visibility == Android.Views.ViewStates.Visible;
        mTitleTextSavedText = TitleText.Text;
        mProgressPanelVisible = ProgressPanel.Visibility == Android.Views.ViewStates.Visible;
        mStatusTextSavedText = StatusText.Text;
    }

    public override void RestoreViewState()
    {
        base.RestoreViewState();

        // Only Visible and Invisible are restored; a view saved in any other state comes back
        // Invisible.
        ResultList.Visibility = mResultListVisible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        TitleText.Visibility = mTitleTextVisible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        TitleText.Text = mTitleTextSavedText;
        ProgressPanel.Visibility = mProgressPanelVisible ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        StatusText.Text = mStatusTextSavedText;
    }

    /// <summary>
    /// Returns to the list state and empties the status text; AsyncLoadScreen calls this after
    /// every sync attempt.
    /// </summary>
    public void ResetLoadingView()
    {
        ResultList.Visibility = Android.Views.ViewStates.Visible;
        ProgressPanel.Visibility = Android.Views.ViewStates.Invisible;
        StatusText.Text = string.Empty;
        TitleText.Visibility = Android.Views.ViewStates.Invisible;
    }

    /// <summary>
    /// Shows the progress panel with no text yet; a sync calls this before its first progress
    /// report.
    /// </summary>
    public void ClearStatus()
    {
        ShowStatus(string.Empty);
    }

    /// <summary>
    /// Switches to the progress state on every call, so repeated progress reports just replace the
    /// text while the panel stays visible.
    /// </summary>
    public void ShowStatus(string text)
    {
        StatusText.Text = text;
        ProgressPanel.Visibility = Android.Views.ViewStates.Visible;
        TitleText.Visibility = Android.Views.ViewStates.Invisible;
        ResultList.Visibility = Android.Views.ViewStates.Invisible;
    }

    /// <summary>
    /// Shows a message in place of both the list and the progress panel.
    /// </summary>
    public void SetTitleText(string text)
    {
        TitleText.Text = text;
        TitleText.Visibility = Android.Views.ViewStates.Visible;
        ResultList.Visibility = Android.Views.ViewStates.Invisible;
        ProgressPanel.Visibility = Android.Views.ViewStates.Invisible;
    }
}
