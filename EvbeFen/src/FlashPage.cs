/*
 * Drives a screen that either writes firmware to a chosen vehicle control unit or, in update mode,
 * reads that unit's memory into a dump file, showing progress, status text and prompts while the
 * work runs. The button handler checks preconditions and then starts one of two async operations.
 * Both operations wrap their work in BeginOperation and EndOperation, which block back navigation
 * and keep the screen awake. Progress reports from the session object flow through OnProgress into
 * the ring and the status text. Prompts raised during flashing are held in pendingPrompt until
 * they are answered, and widget states are copied into fields on SaveViewState and written back on
 * RestoreViewState so a rebuilt view matches the previous one.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class FlashPage : HudViewControllerBase
{
    const int MinBatteryPercent = 20;

    /// <summary>
    /// Snapshot of widget state, filled by SaveViewState and read back by RestoreViewState;
    /// savedStatusText is also seeded in Init so it holds text before the first save.
    /// </summary>
    string savedStatusText;
    Color savedStatusColor;
    int savedProgressValue;
    bool savedIndeterminate;
    bool progressHidden;
    bool cancelHidden;
    bool descriptionHidden;
    bool warningHidden;
    /// <summary>
    /// Prompt awaiting an answer; it stays non-null until RespondToPrompt runs, which lets
    /// ViewDidLoad show it again and lets OnPromptDismissed tell a bare dismissal from one that
    /// follows a button press.
    /// </summary>
    PromptDialog pendingPrompt;

    protected override int LayoutId => Resource.Layout.flash_page;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.content_view)]
    View BoundsView { get; set; }

    [Bind(Resource.Id.status_text)]
    TextView StatusText { get; set; }

    [Bind(Resource.Id.status_progress)]
    CircularProgressBar ProgressRing { get; set; }

    [Bind(Resource.Id.flash_button)]
    Button CancelButton { get; set; }

    [Bind(Resource.Id.flash_description_text)]
    TextView DescriptionText { get; set; }

    [Bind(Resource.Id.flash_warning_text)]
    TextView WarningText { get; set; }

    bool isUpdateMode;
    public bool IsUpdateMode
    {
        get => isUpdateMode;
        set => isUpdateMode = value;
    }

    EcuType targetEcu;
    public EcuType TargetEcu
    {
        get => targetEcu;
        set => targetEcu = value;
    }

    string firmwarePath;
    public string FirmwarePath
    {
        get => firmwarePath;
        set => firmwarePath = value;
    }

    /// <summary>
    /// The cast throws if the current session is not an AppState.
    /// </summary>
    AppState Programmer => (AppState)SettingsManager.Instance.CurrentSession;

    public override void Init()
    {
        base.Init();

        Title = IsUpdateMode ? StringTable.GetString(110472) : StringTable.GetString(108661);
        savedStatusText = StringTable.GetString(110542);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(BoundsView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        CancelButton.Text = IsUpdateMode ? StringTable.GetString(110229) : StringTable.GetString(110536);
        ProgressRing.BarTrackColor = ThemeResolver.ResolveColor(Theme, Resource.Attribute.progressTrackColor);
        ProgressRing.Value = 0;
        ProgressRing.IsIndeterminate = true;
        StatusText.Text = StringTable.GetString(110254);
        ProgressRing.Visibility = ViewStates.Invisible;
        CancelButton.Visibility = ViewStates.Visible;
        DescriptionText.Visibility = ViewStates.Visible;
        WarningText.Visibility = ViewStates.Invisible;
        CancelButton.Click += OnCancelClick;

        // A prompt still unanswered when the previous view was torn down is shown again so it can
        // still be answered.
        if (pendingPrompt != null)
            ShowPrompt(pendingPrompt);
    }

    public override void SaveViewState()
    {
        base.SaveViewState();

        savedIndeterminate = ProgressRing.IsIndeterminate;
        progressHidden = ProgressRing.Visibility == ViewStates.Invisible;
        descriptionHidden = DescriptionText.Visibility == ViewStates.Invisible;
        cancelHidden = CancelButton.Visibility == ViewStates.Invisible;
        savedStatusColor = new Color(StatusText.TextColors.DefaultColor);
        savedProgressValue = ProgressRing.Value;
        warningHidden = WarningText.Visibility == ViewStates.Invisible;
        savedStatusText = StatusText.Text;
    }

    public override void RestoreViewState()
    {
        base.RestoreViewState();

        ProgressRing.IsIndeterminate = savedIndeterminate;
        StatusText.SetTextColor(savedStatusColor);
        StatusText.Text = savedStatusText;
        ProgressRing.Value = savedProgressValue;
        ProgressRing.Visibility = progressHidden ? ViewStates.Invisible : ViewStates.Visible;
        CancelButton.Visibility = cancelHidden ? ViewStates.Invisible : ViewStates.Visible;
        DescriptionText.Visibility = descriptionHidden ? ViewStates.Invisible : ViewStates.Visible;
        WarningText.Visibility = warningHidden ? ViewStates.Invisible : ViewStates.Visible;
    }

    public override bool BackPressed()
    {
        // Returning true consumes the press while an operation is running.
        if (IsBackBlocked)
            return true;

        // In flash mode a hidden button means an operation has run and not failed, since only the
        // catch blocks show it again; back then returns to the root instead of the previous page.
        if (CancelButton.Visibility == ViewStates.Invisible && !IsUpdateMode)
        {
            NavigationController.PopToRootViewController(true);
            return true;
        }

        return base.BackPressed();
    }

    void OnCancelClick(object sender, EventArgs e)
    {
        // When the settings ask for a compatibility check, the status page is pushed and no
        // operation starts.
        if (!IsUpdateMode && SettingsManager.Instance.NeedsCompatibilityCheck)
        {
            NavigationController.PushViewController(new PageStatusFragment(), true);
            return;
        }

        // With the threshold at 20, a capacity of 19 shows the alert and stops here, while 20
        // passes.
        if (IsBatteryBelow(MinBatteryPercent))
        {
            ShowAlert(StringTable.GetString(110322), string.Format(StringTable.GetString(109877), MinBatteryPercent));
            return;
        }

        // The task is not awaited; each operation catches its own exceptions and reports them on
        // this page.
        if (IsUpdateMode)
            TaskExtensions.Forget(DumpRomAsync());
        else
            TaskExtensions.Forget(FlashFirmwareAsync());
    }

    bool IsBatteryBelow(int threshold)
    {
        int capacity;
        bool isBelow;

        BatteryManager batteryManager = (BatteryManager)ApplicationContext.GetSystemService(StringTable.GetString(109950));

        // Capacity is the remaining charge as a percentage from 0 to 100.
        capacity = batteryManager.GetIntProperty((int)BatteryProperty.Capacity);
        isBelow = capacity < threshold;
        return isBelow;
    }

    async Task FlashFirmwareAsync()
    {
        EcuInfo2 ecu;

        BeginOperation();
        // Handlers are attached before the flash and removed in finally, so repeated runs do not
        // stack subscriptions.
        Programmer.DiagnosticReportReady += OnDiagnosticReportReady;
        Programmer.LogFilePath = LogFiles.BuildFileName(FileKind.Delete2);
        Programmer.FileStore = new CachedFileStore
            (SettingsManager.Instance.Settings.Account.AccessToken);
        Programmer.PromptRequested += OnPromptRequested;

        try
        {
            // Single throws when no unit or more than one unit matches TargetEcu; that lands in
            // the general catch and is shown as an alert.
            ecu = SettingsManager.Instance.CurrentVehicle.Ecus.Single(IsTargetEcu);

            // Progress<T> invokes OnProgress through the synchronization context captured when it
            // is constructed here.
            await Programmer.FlashAsync(ecu, FirmwarePath, new Progress<NameIndexPair>(OnProgress));

            StatusText.Text = StringTable.GetString(110066);
            StatusText.SetTextColor(SecondaryColor);
        }
        catch (TransferException)
        {
            // Transfer failures and cancellation each get their own status text without an alert;
            // any other exception also shows its message in an alert.
            StatusText.Text = StringTable.GetString(109582);
            StatusText.SetTextColor(PrimaryColor);
            CancelButton.Visibility = ViewStates.Visible;
        }
        catch (OperationCanceledException)
        {
            StatusText.Text = StringTable.GetString(109627);
            StatusText.SetTextColor(PrimaryColor);
            CancelButton.Visibility = ViewStates.Visible;
        }
        catch (Exception ex)
        {
            StatusText.Text = StringTable.GetString(109608);
            StatusText.SetTextColor(PrimaryColor);
            CancelButton.Visibility = ViewStates.Visible;
            ShowAlert(StringTable.GetString(109686), ex.Message);
        }
        finally
        {
            Programmer.DiagnosticReportReady -= OnDiagnosticReportReady;
            EndOperation();
            Programmer.PromptRequested -= OnPromptRequested;
        }
    }

    async Task DumpRomAsync()
    {
        EcuInfo2 ecu;
        string dumpPath;

        BeginOperation();
        // The path is built before the try block so the catch can delete a partial dump.
        dumpPath = LogFiles.BuildFileName(FileKind.RomDump);

        try
        {
            ecu = SettingsManager.Instance.CurrentVehicle.Ecus.Single(IsTargetEcuForDump);

            await Programmer.ReadRomAsync(ecu, dumpPath, new Progress<NameIndexPair>(OnProgress));

            StatusText.Text = StringTable.GetString(103182);
            StatusText.SetTextColor(SecondaryColor);
        }
        catch (Exception ex)
        {
            // Removes whatever was written before the failure; File.Delete does nothing when the
            // file was never created, for example when Single fails first.
            File.Delete(dumpPath);
            StatusText.Text = StringTable.GetString(103211);
            StatusText.SetTextColor(PrimaryColor);
            CancelButton.Visibility = ViewStates.Visible;
            ShowAlert(StringTable.GetString(103217), ex.Message);
        }
        finally
        {
            EndOperation();
        }
    }

    /// <summary>
    /// Switches the widgets into the running layout: button and description hidden, ring and
    /// warning shown. The status color is reset to the theme's primary text color because an
    /// earlier run may have left it set to the success or failure color.
    /// </summary>
    void BeginOperation()
    {
        IsBackBlocked = true;
        DescriptionText.Visibility = ViewStates.Invisible;
        StatusText.Text = "";
        SetKeepScreenOn(true);
        StatusText.SetTextColor(ThemeResolver.ResolveColor(Activity.Theme, Android.Resource.Attribute.TextColorPrimary));
        WarningText.Visibility = ViewStates.Visible;
        CancelButton.Visibility = ViewStates.Invisible;
        ProgressRing.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Undoes only the blocking, the keep-awake flag, the ring and the warning; the button and
    /// description stay as they are, so each catch block shows the button itself.
    /// </summary>
    void EndOperation()
    {
        SetKeepScreenOn(false);
        IsBackBlocked = false;
        ProgressRing.Visibility = ViewStates.Invisible;
        WarningText.Visibility = ViewStates.Invisible;
    }

    void OnProgress(NameIndexPair progress)
    {
        // An index of -1 switches the ring to indeterminate with empty text; any other index, for
        // example 42, sets the value to 42, formats it into the ring text and leaves indeterminate
        // mode.
        if (progress.Index != -1)
        {
            ProgressRing.Value = progress.Index;
            ProgressRing.ValueText = string.Format(StringTable.GetString(109969), progress.Index);
            ProgressRing.IsIndeterminate = false;
        }
        else
        {
            ProgressRing.IsIndeterminate = true;
            ProgressRing.ValueText = "";
        }
        StatusText.Text = progress.Name;
    }

    void OnDiagnosticReportReady(object sender, DiagnosticInfo e) => SettingsManager.Instance.SendDiagnosticReport(e);
    void OnPromptRequested(object sender, PromptDialog e)
    {
        pendingPrompt = e;
        ShowPrompt(e);
    }

    /// <summary>
    /// The title is optional, while the message and both buttons are always set; closing the dialog
    /// without pressing a button reaches OnPromptDismissed.
    /// </summary>
    void ShowPrompt(PromptDialog prompt)
    {
        var builder = new AlertDialog.Builder(Activity);
        var title = prompt.Title;
        if (title != null)
        {
            builder.SetTitle(title);
        }
        var dialog = builder.SetMessage(prompt.Message)
        .SetPositiveButton(StringTable.GetString(110018), OnPromptAccepted)
        .SetNegativeButton(StringTable.GetString(110073), OnPromptDeclined)
        .SetOnDismissListener(new DismissListener((Action)OnPromptDismissed)).Create();
        dialog.Show();
    }

    void OnPromptDismissed()
    {
        // After a button press, RespondToPrompt has already cleared pendingPrompt, so the
        // dismissal that follows does nothing; a dismissal on its own counts as a decline.
        if (pendingPrompt != null)
        {
            RespondToPrompt(accepted: false);
        }
    }

    void RespondToPrompt(bool accepted)
    {
        pendingPrompt.Respond(accepted);
        pendingPrompt = null;
    }

    bool IsTargetEcu(EcuInfo2 ecu)
    {
        return ecu.TargetEcuType == TargetEcu;
    }

    bool IsTargetEcuForDump(EcuInfo2 ecu)
    {
        // Same test as IsTargetEcu, used to select the unit to read.
        return ecu.TargetEcuType == TargetEcu;
    }

    void OnPromptAccepted(object sender, Android.Content.DialogClickEventArgs e)
    {
        RespondToPrompt(accepted: true);
    }

    void OnPromptDeclined(object sender, Android.Content.DialogClickEventArgs e)
    {
        RespondToPrompt(accepted: false);
    }
    /// <summary>
    /// Adapts a managed Action to Android's dismiss listener interface; it derives from
    /// Java.Lang.Object so it can be handed to the Java side.
    /// </summary>
    class DismissListener
   : Java.Lang.Object
   , IDialogInterfaceOnDismissListener
    {
        readonly Action onDismiss;

        public DismissListener(Action handler)
        {
            onDismiss = handler;
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            onDismiss();
        }
    }
}
