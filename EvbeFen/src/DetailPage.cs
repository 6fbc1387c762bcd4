/*
 * Android screen that lets the user pick a Bluetooth device and either claim a license on it or
 * fetch a value from it into a shareable report. Init seeds the report text and the button flags,
 * and ViewDidLoad wires the three buttons. UpdateLicenseList copies Report and the flags into the
 * views. Both claim buttons go through HandleClaimLicense, which starts device selection and runs
 * ClaimLicense without awaiting it. ClaimLicense connects, checks status, opens a session, then
 * releases whatever is open, whether or not a step threw.
 */
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;

internal class DetailPage : BluetoothDeviceActivity
{
    protected override int LayoutId
    {
        get { return Resource.Layout.ViewLicensesLayout; }
    }

    protected override int ToolbarId
    {
        get { return Resource.Id.View_Licenses_Toolbar; }
    }

    [Bind(Resource.Id.View_Licenses_List_View)]
    View ListView { get; set; }

    [Bind(Resource.Id.View_Licenses_Title_TextView)]
    TextView Title_Label { get; set; }

    [Bind(Resource.Id.View_Licenses_Claim_btn)]
    Button ClaimBtn { get; set; }

    [Bind(Resource.Id.View_Licenses_Create_Own_btn)]
    Button CreateOwnBtn { get; set; }

    [Bind(Resource.Id.View_Licenses_Report_btn)]
    Button ReportBtn { get; set; }

    /// <summary>
    /// Text shown in the title label and shared by the report button; holds the latest result or
    /// error message.
    /// </summary>
    string Report { get; set; }

    bool EnableClaim { get; set; }

    bool EnableReport { get; set; }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(82069);
        Report = StringTable.GetString(83733);
        EnableClaim = true;
        EnableReport = false;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        CreateOwnBtn.Click += CreateOwnBtnOnClick;

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        UpdateLicenseList();

        ClaimBtn.Click += ClaimBtnOnClick;

        ReportBtn.Click += ReportBtnOnClick;
    }

    private void CreateOwnBtnOnClick(object sender, System.EventArgs e)
    {
        HandleClaimLicense(false);
    }

    private void ClaimBtnOnClick(object sender, System.EventArgs e)
    {
        HandleClaimLicense(true);
    }

    private void HandleClaimLicense(bool claim)
    {
        if (HasCallback)
        {
            return;
        }

        BeginDeviceSelection(deviceName =>
        {
            // On a null name no connection is attempted; only the report text changes and the view
            // is refreshed.
            if (deviceName != null)
            {
                // The task is discarded, but ClaimLicense catches its own exceptions, so the
                // outcome reaches the user through Report.
                ClaimLicense(deviceName, claim).Forget();
                return;
            }

            Report = StringTable.GetString(83474);
            UpdateLicenseList();
        });
    }

    private void ReportBtnOnClick(object sender, System.EventArgs e)
    {
        ReportSharer.ShareText(Activity, StringTable.GetString(83946), Report);
    }

    private void UpdateLicenseList()
    {
        Title_Label.Text = Report;

        ClaimBtn.Enabled = EnableClaim;

        CreateOwnBtn.Enabled = EnableClaim;

        ReportBtn.Enabled = EnableReport;
    }

    private async Task ClaimLicense(string deviceName, bool claim)
    {
        // Buttons are disabled before the first await so another tap cannot start a second
        // connection; back navigation is blocked for the same span.
        EnableClaim = false;
        EnableReport = false;
        UpdateLicenseList();
        IsBackBlocked = true;
        ShowLoadingWithMessage(StringTable.GetString(83578));

        try
        {
            await SettingsManager.Instance.ConnectAsync(deviceName);

            LoadResult status = await SettingsManager.Instance.ReadStatusAsync();

            // Any status other than Success jumps to the catch block, which shows this message as
            // the report.
            if (status != LoadResult.Success)
            {
                throw new System.Exception(StringTable.GetString(83559));
            }

            StoreAdapter store = (StoreAdapter)SettingsManager.Instance.CreateSession(StringTable.GetString(83671));

            if (claim)
            {
                await store.ExecuteAsync();
                Report = StringTable.GetString(83657);
            }
            else
            {
                Report = await store.FetchValueAsync();
                // Only the fetch path turns sharing on, since only it puts device data into
                // Report.
                EnableReport = true;
            }
        }
        catch (System.Exception ex)
        {
            Report = ex.Message;
        }

        // This cleanup sits after the catch, so it runs on success and failure alike; the checks
        // skip what was never opened, e.g. when ConnectAsync threw.
        if (SettingsManager.Instance.HasSession)
        {
            SettingsManager.Instance.ReleaseSession();
        }

        if (SettingsManager.Instance.HasInterface)
        {
            SettingsManager.Instance.Disconnect();
        }

        HideHud();
        EnableClaim = true;
        UpdateLicenseList();
        IsBackBlocked = false;
    }
}
