/*
 * Shows four values (start, end, low, high) read from the current TcmAdaptationService session,
 * and lets the user read them again or clear them. Init picks up the session, and the first time
 * the screen is pushed, ViewWillAppear starts InitializeAsync, which reads the values under a
 * loading HUD. LoadResultsAsync is the shared read step: it displays the result, caches it in
 * range and isLoaded, and enables both buttons, so ViewDidLoad can redisplay the cached values
 * when the view is rebuilt. Refresh calls FlashFirmwareAsync before reading again, while Clear
 * passes through one or two confirmation dialogs before ClearResultsAsync applies the patch and
 * reads again.
 */
using Android.Widget;
using Android.Views;
using System;
using EvbeFen.Android.Viewtiful;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

internal class DiagnosticsController : HudViewControllerBase
{
    protected override int LayoutId { get { return Resource.Layout.diagnostics_controller_screen; } }
    protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }

    [Bind(Resource.Id.content_view)]
    private Android.Views.View ContentView { get; set; }

    [Bind(Resource.Id.button_read)]
    private Button RefreshButton { get; set; }

    [Bind(Resource.Id.button_clear)]
    private Button ClearButton { get; set; }

    [Bind(Resource.Id.start_value_label)]
    private TextView StartText { get; set; }

    [Bind(Resource.Id.end_value_label)]
    private TextView EndText { get; set; }

    [Bind(Resource.Id.low_value_label)]
    private TextView LowText { get; set; }

    [Bind(Resource.Id.high_value_label)]
    private TextView HighText { get; set; }

    private TcmAdaptationService Session { get; set; }

    /// <summary>
    /// Holds the last successfully read values and is meaningful only while isLoaded is true.
    /// </summary>
    private RangeValues range;
    private bool isLoaded;

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(107378);

        // The cast throws InvalidCastException if the current session is a different type.
        Session = (TcmAdaptationService)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ContentView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        // The buttons stay disabled until a read has succeeded, which also ensures range holds
        // read values by the time ConfirmClear can run.
        RefreshButton.Enabled = false;
        ClearButton.Enabled = false;

        if (isLoaded)
        {
            ShowRange(range);
            RefreshButton.Enabled = true;
            ClearButton.Enabled = true;
        }

        RefreshButton.Click += OnRefreshButtonClick;
        ClearButton.Click += OnClearButtonClick;
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // Loads only when the controller is being added to its parent, so reappearing after a
        // pushed screen is closed does not read again.
        if (IsMovingToParentViewController)
            InitializeAsync().Forget();
    }

    private void ShowRange(RangeValues values)
    {
        string format = StringTable.GetString(107498);

        StartText.Text = values.Start.ToString(format);
        EndText.Text = values.End.ToString(format);
        LowText.Text = values.Low.ToString(format);
        HighText.Text = values.High.ToString(format);
    }

    /// <summary>
    /// If the read throws, the exception propagates before range, isLoaded or the buttons change,
    /// so the previous values and states remain; every caller catches it and shows the message.
    /// </summary>
    private async Task LoadResultsAsync()
    {
        var result = await Session.ReadVersionAsync();

        ShowRange(result);
        range = result;
        isLoaded = true;
        RefreshButton.Enabled = true;
        ClearButton.Enabled = true;
    }

    private async Task InitializeAsync()
    {
        try
        {
            ShowLoading();
            await LoadResultsAsync();
            HideHud();
        }
        catch (Exception e)
        {
            ShowError(e.Message);
        }
    }

    private void OnRefreshButtonClick(object sender, EventArgs e)
    {
        RefreshAsync().Forget();
    }

    private void OnClearButtonClick(object sender, EventArgs e)
    {
        new AlertDialog.Builder(Activity)
            .SetTitle(StringTable.GetString(107051))
            .SetMessage(StringTable.GetString(107074))
            .SetPositiveButton(StringTable.GetString(107211), OnClearConfirmed)
            .SetNegativeButton(StringTable.GetString(107202), (s, args) => { })
            .Show();
    }

    private async Task RefreshAsync()
    {
        try
        {
            ShowLoading();
            await Session.FlashFirmwareAsync();
            await LoadResultsAsync();
            HideHud();
        }
        catch (Exception e)
        {
            ShowError(e.Message);
        }
    }

    private void ConfirmClear()
    {
        // If all four values are zero, the second dialog is skipped and the clear runs without
        // FlashFirmwareAsync. For example, 0,0,0,0 goes straight to ClearResultsAsync(false),
        // while 0,5,0,0 shows the three-way dialog.
        if (range.Start == 0 && range.End == 0 && range.Low == 0 && range.High == 0)
        {
            ClearResultsAsync(false).Forget();
            return;
        }

        // The positive button clears with FlashFirmwareAsync first, the negative button clears
        // without it, and the neutral button only closes the dialog.
        new AlertDialog.Builder(Activity)
            .SetTitle(StringTable.GetString(106763))
            .SetMessage(StringTable.GetString(106834))
            .SetPositiveButton(StringTable.GetString(106533), OnClearWithRefresh)
            .SetNegativeButton(StringTable.GetString(108105), OnClearWithoutRefresh)
            .SetNeutralButton(StringTable.GetString(108167), (s, args) => { })
            .Show();
    }

    private async Task ClearResultsAsync(bool confirmed)
    {
        // The screen is kept on for the whole sequence; the reset after the try/catch runs after
        // both success and a caught failure.
        SetKeepScreenOn(true);
        try
        {
            ShowLoadingWithMessage(StringTable.GetString(107947));
            // The confirmed flag only adds a FlashFirmwareAsync call before the patch is applied.
            if (confirmed)
                await Session.FlashFirmwareAsync();
            await Session.ApplyPatchAsync();
            await LoadResultsAsync();
            ShowSuccess(StringTable.GetString(107983));
        }
        catch (Exception e)
        {
            ShowError(e.Message);
        }
        SetKeepScreenOn(false);
    }

    private void OnClearConfirmed(object sender, DialogClickEventArgs e)
    {
        ConfirmClear();
    }

    private void OnClearWithRefresh(object sender, DialogClickEventArgs e)
    {
        ClearResultsAsync(true).Forget();
    }

    private void OnClearWithoutRefresh(object sender, DialogClickEventArgs e)
    {
        ClearResultsAsync(false).Forget();
    }
}
