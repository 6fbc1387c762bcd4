/// <summary>
/// A screen that loads data after a device is chosen, then offers to export the resulting log as a
/// shared file. `Init` sets the starting message and button flags. `ViewDidLoad` pushes that state
/// into the bound views and wires both buttons. A load tap starts device selection, and a chosen
/// path starts `LoadAsync` without awaiting it. `LoadAsync` connects, checks status, runs detection
/// through an importer session, then tears everything down. The `message`, `loadEnabled` and
/// `exportEnabled` fields are the shared state, and `UpdateViews` must run after changing them for
/// the screen to reflect it.
/// </summary>
internal class LoadPageView : BluetoothDeviceActivity {
    private string message;
    private bool loadEnabled;
    private bool exportEnabled;
    private Android.Views.View progressLayout;
    private Android.Widget.TextView messageView;
    private Android.Widget.Button loadButton;
    private Android.Widget.Button exportButton;
    protected override int LayoutId {
        get {
            return Resource.Layout.load_page_view;
        }
    }
    protected override int ToolbarId {
        get {
            return Resource.Id.screen_toolbar;
        }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View ProgressLayout {
        get {
            return progressLayout;
        }
        set {
            progressLayout = value;
        }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.message_view)]
    private Android.Widget.TextView MessageView {
        get {
            return messageView;
        }
        set {
            messageView = value;
        }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.load_button)]
    private Android.Widget.Button LoadButton {
        get {
            return loadButton;
        }
        set {
            loadButton = value;
        }
    }
    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.export_button)]
    private Android.Widget.Button ExportButton {
        get {
            return exportButton;
        }
        set {
            exportButton = value;
        }
    }
    public override void Init() {
        base.Init();
        Title = StringTable.GetString(102806);
        message = StringTable.GetString(102839);
        // Export starts disabled because only a successful detection in `LoadAsync` turns it on.
        exportEnabled = false;
        loadEnabled = true;
        return;
    }
    public override void ViewDidLoad() {
        base.ViewDidLoad();
        // Runs before the handlers are attached so the views already show the state from `Init`.
        UpdateViews();
        LoadButton.Click += new System.EventHandler(OnLoadClicked);
        ExportButton.Click += new System.EventHandler(OnExportClicked);
        InsetsExtensions.SetInsetsPadding(ProgressLayout, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        return;
    }
    private void OnLoadClicked(object sender, System.EventArgs e) {
        // Ignores taps while a device selection callback is still pending, so selection is not
        // started twice.
        if (HasCallback) {
            return;
        }
        BeginDeviceSelection(new BluetoothDeviceActivity.DeviceSelectedHandler(OnDeviceSelected));
    }
    private void OnExportClicked(object sender, System.EventArgs e) {
        string path = default;
        // The compressed log is written under a fixed name in the cache directory, so each export
        // overwrites the previous file before it is shared.
        byte[] data = SettingsManager.Instance.CompressLog();
        path = System.IO.Path.Combine(AppHost.AssetCacheDirectory, StringTable.GetString(102523));
        System.IO.File.WriteAllBytes(path, data);
        ReportSharer.ShareFileAt(Activity, StringTable.GetString(102636), StringTable.GetString(104211), path);
        return;
    }
    private void UpdateViews() {
        MessageView.Text = message;
        LoadButton.Enabled = loadEnabled;
        ExportButton.Enabled = exportEnabled;
        return;
    }
    private async System.Threading.Tasks.Task LoadAsync(string filePath) {
        loadEnabled = false;
        exportEnabled = false;
        UpdateViews();
        // Back navigation stays blocked until the cleanup at the end of this method has run.
        IsBackBlocked = true;
        string logName = null;
        // A log name is passed only when resource updates are off; otherwise `WriteLog` receives
        // null.
        if (!SettingsManager.Instance.Settings.UseResourceUpdates) {
            logName = StringTable.GetString(104304);
        }
        SettingsManager.Instance.WriteLog(logName);
        ShowLoadingWithMessage(StringTable.GetString(104059));
        try {
            await SettingsManager.Instance.ConnectAsync(filePath);
            LoadResult status = await SettingsManager.Instance.ReadStatusAsync();
            // A non-success status is turned into an exception so the general catch below shows
            // its message.
            if (status != LoadResult.Success) {
                throw new System.Exception(StringTable.GetString(104172));
            }
            PageImporter importer = (PageImporter)SettingsManager.Instance.CreateSession(StringTable.GetString(103772));
            string result = await importer.DetectVehicleAsync(new System.Progress<NameIndexPair>(new System.Action<NameIndexPair>(OnProgress)));
            message = result;
            exportEnabled = true;
        } catch (System.OperationCanceledException) {
            message = StringTable.GetString(103749);
        } catch (System.Exception ex) {
            message = ex.Message;
        }
        // Cleanup runs after success and after either catch. The checks skip teardown of parts
        // never set up, for example when `ConnectAsync` throws before any session exists.
        if (SettingsManager.Instance.HasSession) {
            SettingsManager.Instance.ReleaseSession();
        }
        if (SettingsManager.Instance.HasInterface) {
            SettingsManager.Instance.Disconnect();
        }
        HideHud();
        SettingsManager.Instance.EndLog();
        // Only load is re-enabled here, so export stays enabled only if detection succeeded.
        loadEnabled = true;
        UpdateViews();
        IsBackBlocked = false;
    }
    private void OnProgress(NameIndexPair progress) {
        ShowProgress(progress.Name, progress.Index);
    }
    public LoadPageView() {
    }
    private void OnDeviceSelected(string filePath) {
        if (filePath != null) {
            TaskExtensions.Forget(LoadAsync(filePath));
            return;
        }
        // A null path means nothing was selected, so only the message changes and the button flags
        // keep their values.
        message = StringTable.GetString(104255);
        UpdateViews();
    }
}
