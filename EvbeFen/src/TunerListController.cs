/*
 * Loads a list of tuners from a web API, shows them by company name in a list that a search box
 * filters, and, when a row is tapped, saves that tuner to settings and raises TunerSelected.
 * ViewWillAppear starts an asynchronous load, and ViewDidDisappear cancels it through the shared
 * cancellationSource. A completed load fills allTuners and filteredTuners. The search box narrows
 * filteredTuners from allTuners, and RefreshList rebuilds the adapter from filteredTuners. The
 * last error text is kept in errorMessage so that a recreated view shows it again.
 */
using System.Linq;

internal class TunerListController : HudViewControllerBase
{
    /// <summary>
    /// Non-null while a load is pending. A cancelled load returns before clearing it, so the next
    /// ViewWillAppear sees it still set and starts the load again.
    /// </summary>
    private System.Threading.CancellationTokenSource cancellationSource;

    /// <summary>
    /// Set by ShowError and cleared by ShowProgress. ViewDidLoad reads it to choose which of the
    /// two states to restore.
    /// </summary>
    private string errorMessage;

    private Android.Views.View rootView;

    private Android.Widget.LinearLayout loadingLayout;

    private Android.Widget.SearchView searchView;

    private Android.Widget.ListView tunerListView;

    private Android.Widget.TextView errorTextView;

    /// <summary>
    /// Read only in Init, so it has to be set before Init runs to affect the title.
    /// </summary>
    private bool isTitleHidden;

    protected override int LayoutId => Resource.Layout.tuner_list_controller_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.content_view)]
    private Android.Views.View RootView
    {
        get => rootView;
        set => rootView = value;
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.progress)]
    private Android.Widget.LinearLayout LoadingLayout
    {
        get => loadingLayout;
        set => loadingLayout = value;
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.search_view)]
    private Android.Widget.SearchView SearchView
    {
        get => searchView;
        set => searchView = value;
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    private Android.Widget.ListView TunerListView
    {
        get => tunerListView;
        set => tunerListView = value;
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.empty_label)]
    private Android.Widget.TextView ErrorTextView
    {
        get => errorTextView;
        set => errorTextView = value;
    }

    public bool IsTitleHidden
    {
        get => isTitleHidden;
        set => isTitleHidden = value;
    }

    public event System.EventHandler TunerSelected;

    public override void Init()
    {
        base.Init();
        if (IsTitleHidden)
        {
            Title = "EvbeFen Cloud";
        }
        else
        {
            Title = StringTable.GetString(112337);
        }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetWindowInsetsListener(RootView, new EvbeFen.Android.ApplyWindowInsetsCompat(OnApplyWindowInsets));
        // Fills the list from the current filteredTuners. That array is empty before the first
        // load, or holds earlier results if the view is being recreated.
        RefreshList();
        if (errorMessage != null)
        {
            ShowError(errorMessage);
        }
        else
        {
            ShowProgress();
        }
        SearchView.QueryTextChange += OnQueryTextChange;
        TunerListView.ItemClick += OnTunerClick;
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Loading starts when the screen is first pushed, or again when a load was interrupted by
        // the screen disappearing, not when it reappears after a completed load.
        if (IsMovingToParentViewController || cancellationSource != null)
        {
            ShowProgress();
            TaskExtensions.Forget(LoadTunersAsync());
        }
    }

    public override void ViewDidDisappear(bool animated)
    {
        if (cancellationSource != null)
        {
            // Null when no load is pending; cancelling stops an in-flight request so its
            // result is not applied to a hidden view.
            cancellationSource.Cancel();
        }
        base.ViewDidDisappear(animated);
    }

    private async System.Threading.Tasks.Task LoadTunersAsync()
    {
        ShowLoading();
        // A new source is created for each load, replacing whichever source ViewDidDisappear last
        // saw.
        cancellationSource = new System.Threading.CancellationTokenSource();
        try
        {
            var source = new ApiClient3();
            allTuners = await source.GetTunersAsync(cancellationSource.Token);
            filteredTuners = allTuners;
            RefreshList();
        }
        catch (System.Exception ex)
        {
            if (ex is System.OperationCanceledException)
            {
                // This skips both the reset of cancellationSource and HideHud. That is what lets
                // ViewWillAppear resume an interrupted load.
                return;
            }
            // Network failures get a fixed message, server errors show their own message, and
            // anything else gets a generic message and is also passed to Diagnostics2.
            if (ex is System.Net.WebException)
            {
                ShowError(StringTable.GetString(111935));
            }
            else if (ex is ApiException)
            {
                ShowError(ex.Message);
            }
            else
            {
                ShowError(StringTable.GetString(112033));
                Diagnostics2.ReportException(ex);
            }
            // Every failure except cancellation is traced, whatever message was shown.
            System.Diagnostics.Trace.TraceError($"{StringTable.GetString(112068)}{ex.Message}");
        }
        // Reached only after a successful load or a handled failure.
        cancellationSource = null;
        HideHud();
    }

    private void ShowError(string message)
    {
        ErrorTextView.Text = message;
        ErrorTextView.Visibility = Android.Views.ViewStates.Visible;
        LoadingLayout.Visibility = Android.Views.ViewStates.Invisible;
        errorMessage = message;
    }

    private void ShowProgress()
    {
        LoadingLayout.Visibility = Android.Views.ViewStates.Visible;
        ErrorTextView.Visibility = Android.Views.ViewStates.Invisible;
        errorMessage = null;
    }

    private void RefreshList()
    {
        EvbeFen.Android.QuickListItem[] items = filteredTuners
            .Select(tuner => new EvbeFen.Android.QuickListText(tuner.Company, null))
            .ToArray();
        TunerListView.Adapter = new EvbeFen.Android.QuickListAdapter(Activity, items);
    }

    private void OnTunerClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // e.Position matches filteredTuners because the adapter is rebuilt from that same array
        // every time the array changes.
        var tuner = filteredTuners[e.Position];
        SettingsManager.Instance.UpdateTunerInfo(tuner);
        var eventHandler = TunerSelected;
        if (eventHandler != null)
        {
            // The event carries no arguments. Handlers read the chosen tuner from SettingsManager,
            // which the line above has just updated.
            eventHandler.Invoke(this, null);
        }
    }

    private void OnQueryTextChange(object sender, Android.Widget.SearchView.QueryTextChangeEventArgs e)
    {
        // Filtering always starts from allTuners, so deleting characters widens the results again.
        // For example, "ab" keeps "Abc" and "Grab" whatever their case, and an empty query keeps
        // every tuner because Contains("") is true.
        filteredTuners = allTuners.Where(tuner => tuner.Company.Contains(e.NewText, System.StringComparison.CurrentCultureIgnoreCase)).ToArray();
        RefreshList();
    }

    /// <summary>
    /// Starts as an empty array so that searching or refreshing before the first load produces an
    /// empty list instead of failing.
    /// </summary>
    private EvbeFen.WebApi.EvbeFenCloud.Tuner[] allTuners = new EvbeFen.WebApi.EvbeFenCloud.Tuner[0];

    private EvbeFen.WebApi.EvbeFenCloud.Tuner[] filteredTuners = new EvbeFen.WebApi.EvbeFenCloud.Tuner[0];

    public TunerListController()
    {
    }

    /// <summary>
    /// Side padding on the root keeps content clear of the system bars and the display cutout.
    /// Bottom padding on the list lets its last row scroll above the navigation bar; for example, a
    /// 48 px bottom inset gives the list 48 px of bottom padding. Returning Consumed stops the
    /// insets from reaching child views, where they would otherwise be applied a second time.
    /// </summary>
    private AndroidX.Core.View.WindowInsetsCompat OnApplyWindowInsets(Android.Views.View view, AndroidX.Core.View.WindowInsetsCompat windowInsets)
    {
        var typeMask = AndroidX.Core.View.WindowInsetsCompat.Type.SystemBars() | AndroidX.Core.View.WindowInsetsCompat.Type.DisplayCutout();
        var insets = windowInsets.GetInsets(typeMask);
        RootView.SetPadding(insets.Left, 0, insets.Right, 0);
        TunerListView.SetPadding(0, 0, 0, insets.Bottom);
        return AndroidX.Core.View.WindowInsetsCompat.Consumed;
    }
}
