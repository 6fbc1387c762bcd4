/*
 * Runs a link test against a vehicle link created from the settings manager and shows its
 * progress, then either a result panel or a retry button. ViewDidLoad sets the starting visibility
 * and wires the retry button to RunTest. RunTest toggles the views, blocks back navigation and
 * keeps the screen on while awaiting the runner. SaveViewState copies each view's visibility into
 * fields, and RestoreViewState writes them back and reapplies the last result.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Util;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using EvbeFen.Android.Viewtiful;

class PageStatusFragment : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.link_test_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View rootLayout { get; set; }

    [Bind(Resource.Id.info_layout)]
    ViewGroup infoLayout { get; set; }

    [Bind(Resource.Id.status_text)]
    TextView statusTextView { get; set; }

    [Bind(Resource.Id.status_progress)]
    ProgressBar progressBar { get; set; }

    [Bind(Resource.Id.hint_text)]
    TextView hintTextView { get; set; }

    [Bind(Resource.Id.retry_button)]
    Button retryButton { get; set; }

    [Bind(Resource.Id.result_layout)]
    ViewGroup resultLayout { get; set; }

    [Bind(Resource.Id.result_image_view)]
    ImageView resultImageView { get; set; }

    [Bind(Resource.Id.result_text_view)]
    TextView resultTextView { get; set; }

    /// <summary>
    /// Filled by SaveViewState and read by RestoreViewState; they record only Visible or not, so a
    /// view that was Gone comes back Invisible.
    /// </summary>
    bool infoLayoutVisible;
    bool statusTextVisible;
    bool progressBarVisible;
    bool hintTextVisible;
    bool retryButtonVisible;
    bool resultLayoutVisible;

    /// <summary>
    /// Outcome of the last run that finished without throwing; it stays false before any run, so a
    /// restore at that point shows the failure image and text.
    /// </summary>
    bool testPassed;

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(rootLayout, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);
        infoLayout.Visibility = ViewStates.Visible;
        statusTextView.Visibility = ViewStates.Invisible;
        progressBar.Visibility = ViewStates.Invisible;
        hintTextView.Visibility = ViewStates.Invisible;
        resultLayout.Visibility = ViewStates.Invisible;

        // The returned task is handed to Forget rather than awaited; RunTest catches its own
        // exceptions and restores the controls itself.
        retryButton.Click += (sender, args) => TaskExtensions.Forget(RunTest());
    }

    public override void SaveViewState()
    {
        base.SaveViewState();

        infoLayoutVisible = infoLayout.Visibility == ViewStates.Visible;
        statusTextVisible = statusTextView.Visibility == ViewStates.Visible;
        progressBarVisible = progressBar.Visibility == ViewStates.Visible;
        hintTextVisible = hintTextView.Visibility == ViewStates.Visible;
        retryButtonVisible = retryButton.Visibility == ViewStates.Visible;
        resultLayoutVisible = resultLayout.Visibility == ViewStates.Visible;
    }

    public override void RestoreViewState()
    {
        base.RestoreViewState();

        infoLayout.Visibility = infoLayoutVisible ? ViewStates.Visible : ViewStates.Invisible;
        statusTextView.Visibility = statusTextVisible ? ViewStates.Visible : ViewStates.Invisible;
        progressBar.Visibility = progressBarVisible ? ViewStates.Visible : ViewStates.Invisible;
        hintTextView.Visibility = hintTextVisible ? ViewStates.Visible : ViewStates.Invisible;
        retryButton.Visibility = retryButtonVisible ? ViewStates.Visible : ViewStates.Invisible;
        resultLayout.Visibility = resultLayoutVisible ? ViewStates.Visible : ViewStates.Invisible;

        // The result image and text are not among the saved flags, so they are rebuilt from
        // testPassed here.
        SetTestResult(testPassed);
    }

    async Task RunTest()
    {
        // Both settings are undone after the try/catch, so they are reset whether the run passes,
        // fails or throws an Exception.
        IsBackBlocked = true;

        SetKeepScreenOn(true);
        retryButton.Visibility = ViewStates.Invisible;
        progressBar.Visibility = ViewStates.Visible;
        statusTextView.Visibility = ViewStates.Visible;
        hintTextView.Visibility = ViewStates.Visible;

        var runner = SettingsManager.Instance.CreateVehicleLink();
        try
        {
            // Progress<T> posts each report to the synchronization context current when it is
            // constructed, here the one the click handler started on, so ProgressUpdate can touch
            // the progress bar.
            var testProgress = new Progress<int>(ProgressUpdate);
            var passed = await runner.RunAsync(testProgress);

            // The result view is filled before the result layout is shown; only a passing run
            // marks the OS version as tested.
            SetTestResult(passed);
            if (passed)
            {
                SettingsManager.Instance.MarkOsVersionTested();
            }
            testPassed = passed;

            infoLayout.Visibility = ViewStates.Invisible;
            resultLayout.Visibility = ViewStates.Visible;
        }
        catch (Exception e)
        {
            // On an exception the pre-run controls return so the user can retry, and the message
            // is shown; testPassed and the result layout keep their earlier state.
            retryButton.Visibility = ViewStates.Visible;
            progressBar.Visibility = ViewStates.Invisible;
            statusTextView.Visibility = ViewStates.Invisible;
            hintTextView.Visibility = ViewStates.Invisible;
            ShowMessage(e.Message);
        }

        SetKeepScreenOn(false);
        IsBackBlocked = false;
    }

    void ProgressUpdate(int value)
    {
        progressBar.Progress = value;
    }

    /// <summary>
    /// Maps the outcome to one of two fixed image and string-table pairs, used both after a run and
    /// on restore.
    /// </summary>
    void SetTestResult(bool success)
    {
        if (success)
        {
            resultImageView.SetImageResource(Resource.Id.PerfMeasNames);
            resultTextView.Text = StringTable.GetString(103371);
        }
        else
        {
            resultImageView.SetImageResource(Resource.Id.PerfResults);
            resultTextView.Text = StringTable.GetString(103016);
        }
    }
}
