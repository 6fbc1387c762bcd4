using System;
using System.Text;
using System.Threading.Tasks;
using Android.Widget;
using Android.Views;
using DrareTo.Droid;
using Viewtiful = EvbeFen.Android.Viewtiful;
using QuickList = EvbeFen.Android;

class MainScreen : HudViewControllerBase
{
    private QuickList.QuickListItem[] m_vehicleOptions;
    [Viewtiful.Bind(Resource.Id.VehicleOptionsList)]
    private ListView m_vehicleOptionsList { get; set; }
    [Viewtiful.Bind(Resource.Id.TxtViewNoMaps)]
    private TextView m_noMapsTextView { get; set; }
    protected override int LayoutId
    {
        get { return Resource.Layout.OBD2HealthCheckScreen; }
    }

    protected override int ToolbarId => Resource.Id.MainToolbar;

    public override void Init()
    {
        base.Init();

        this.Title = Messages.HealthCheckScreenTitle;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(m_vehicleOptionsList, ViewFlags.None | ViewFlags.Top | ViewFlags.Selectable);
        // Options are listed only when a session exists; otherwise the list is hidden and the
        // notice shown, and both screens read this same session.
        if (SettingsManager.Instance.CurrentSession != null)
        {
            AddVehicleOptionsToList();
        }
        else
        {
            m_vehicleOptionsList.Visibility = ViewStates.Invisible;
            m_noMapsTextView.Visibility = ViewStates.Visible;
        }


        m_vehicleOptionsList.ItemClick += OnItemClick;
    }

    private void AddVehicleOptionsToList()
    {
        // Array order is the display order, and e.Position in OnItemClick indexes straight into
        // this array.
        m_vehicleOptions = new QuickList.QuickListItem[]{
            new QuickList.QuickListText(Messages.HealthCheckScreenMiL,typeof(PrimaryScreen).ToString()),
            new QuickList.QuickListText(Messages.DTCListTile,typeof(SecondaryScreen).ToString())
        };
        m_vehicleOptionsList.Adapter = new QuickList.QuickListAdapter(Activity, m_vehicleOptions);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // The Tag holds the type name set in AddVehicleOptionsToList, so the lookup depends on
        // m_vehicleOptions keeping the same order as the adapter's rows.
        string selectedString = ((string)m_vehicleOptions[e.Position].Tag);

        // Both sides use typeof(...).ToString(), so renaming a screen class keeps the tags and the
        // comparison in step.
        if (selectedString == typeof(PrimaryScreen).ToString())
        {
            NavigationController.PushViewController(new PrimaryScreen(), true);
        }
        else if (selectedString == typeof(SecondaryScreen).ToString())
        {
            NavigationController.PushViewController(new SecondaryScreen(), true);
        }
    }

}

class PrimaryScreen : HudViewControllerBase
{
    protected override int LayoutId
    {
        get { return Resource.Layout.OBD2_MILScannerScreen; }
    }

    protected override int ToolbarId => Resource.Id.MainToolbar;
    [Viewtiful.Bind(Resource.Id.btParentLayoutMIL)]
    private Android.Views.View m_ParentLayoutMIL { get; set; }
    [Viewtiful.Bind(Resource.Id.btnStartMILScanner)]
    private Button m_btnStartMILScanner { get; set; }
    private AsyncChannel m_channel { get; set; }


    public override void Init()
    {
        base.Init();
        Title = Messages.TitleMILScanner;
        // Init runs before ViewDidLoad, so the channel is captured before the button is wired. A
        // null session casts to null.
        m_channel = (AsyncChannel)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(m_ParentLayoutMIL, ViewFlags.None | ViewFlags.Top | ViewFlags.Selectable);
        m_btnStartMILScanner.Click += OnXeryScanButtonClicked;
    }

    private void OnXeryScanButtonClicked(object p_sender, EventArgs p_eventArgs)
    {
        // The returned task is not awaited, so the click handler returns at once. Errors from
        // ConnectAsync are caught inside HandleXeryScanButtonPress.
        TaskExtensions.Forget(HandleXeryScanButtonPress());
    }

    private async Task HandleXeryScanButtonPress()
    {
        // Back navigation stays blocked and the screen stays awake while the await runs. Both
        // flags are reset after the try/catch, so a failed connect restores them too.
        IsBackBlocked = true;
        SetKeepScreenOn(true);
        ShowLoadingWithMessage(string.Format(Messages.ScanningForFaults, 15));

        try
        {
            await m_channel.ConnectAsync();
            ShowSuccess(StringTable.GetString(113831));
        }
        catch (Exception ex)
        {
            ShowError(ex.Message);
        }

        SetKeepScreenOn(false);
        IsBackBlocked = false;
    }
}

class SecondaryScreen : HudViewControllerBase
{
    protected override int LayoutId
    {
        get { return Resource.Layout.OBD2_DTCScannerScreen; }
    }

    protected override int ToolbarId => Resource.Id.MainToolbar;
    [Viewtiful.Bind(Resource.Id.btParentLayoutDTC)]
    private Android.Views.View m_ParentLayoutDTC { get; set; }
    [Viewtiful.Bind(Resource.Id.btnStartDTCScanner)]
    private Button m_btnStartDTCScanner { get; set; }
    private AsyncChannel m_channel { get; set; }

    public override void Init()
    {
        base.Init();
        Title = Messages.TitleDTCScanner;
        m_channel = (AsyncChannel)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(m_ParentLayoutDTC, ViewFlags.None | ViewFlags.Top | ViewFlags.Selectable);
        m_btnStartDTCScanner.Click += OnStoredDTCScanButtonClicked;
    }

    private void OnStoredDTCScanButtonClicked(object sender, EventArgs eventArgs)
    {
        TaskExtensions.Forget(HandleDTCScanButtonPress());
    }

    private async Task HandleDTCScanButtonPress()
    {
        // Same guard as PrimaryScreen: back is blocked and the screen is kept awake until
        // DisconnectAsync finishes or throws.
        IsBackBlocked = true;
        SetKeepScreenOn(true);
        ShowLoadingWithMessage(string.Format(Messages.ScanningForFaults, 45));

        try
        {
            await m_channel.DisconnectAsync();
            ShowSuccess(StringTable.GetString(107043));
        }
        catch (Exception ex)
        {
            // Only the exception's Message reaches the user. The flags below are reset on this
            // path as well.
            ShowError(ex.Message);
        }

        SetKeepScreenOn(false);
        IsBackBlocked = false;
    }
}
