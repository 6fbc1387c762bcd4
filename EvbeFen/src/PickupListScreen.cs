/*
 * Shows five timing values read from the current session as name/value rows. ViewWillAppear starts
 * LoadItemsAsync without awaiting it, but only when the screen is being pushed. That method shows
 * a loading indicator, awaits ReadEcuInfoAsync, builds the rows, then binds them and hides the
 * indicator. Rows are kept in items so that ViewDidLoad can rebind them if the view is recreated.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Text;


using EvbeFen.Android;

using Color = Android.Graphics.Color;
using EvbeFen.Android.Viewtiful;

class PickupListScreen : HudViewControllerBase
{
    /// <summary>
    /// Stays null until LoadItemsAsync succeeds, and a failed load leaves the previous rows in
    /// place.
    /// </summary>
    QuickListItem[] items;

    protected override int LayoutId { get { return Resource.Layout.list_screen; } }
    protected override int ToolbarId { get { return Resource.Id.screen_toolbar; } }


    [Bind(Resource.Id.item_list)]
    ListView ListView { get; set; }

    TcmAdaptationService Session { get; set; }

    protected override int OptionsMenuId { get { return Resource.Menu.status_reset_menu; } }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(109929);
        // The cast throws InvalidCastException if the current session is not a
        // TcmAdaptationService.
        Session = (TcmAdaptationService)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Horizontal | ViewFlags.Vertical | ViewFlags.Selectable);
        if (items != null)
        {
            ListView.Adapter = new QuickListAdapter(Activity, items);
        }            
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);
        // Returning to this screen from one above it shows the cached rows without another read.
        if (IsMovingToParentViewController)
        {
            // Forget drops the task, so LoadItemsAsync catches its own exceptions.
            TaskExtensions.Forget(LoadItemsAsync());
        }
    }

    async System.Threading.Tasks.Task LoadItemsAsync()
    {
        try
        {
            ShowLoading();

            TimingParams timing = await Session.ReadEcuInfoAsync();

            // Row order is fixed: Min, Max, Step, Window, Offset, each formatted with ToString.
            items = new QuickListItem[]{
                        new QuickListNameValue(StringTable.GetString(109984), timing.Min.ToString()),
                        new QuickListNameValue(StringTable.GetString(109653), timing.Max.ToString()),
                        new QuickListNameValue(StringTable.GetString(109680), timing.Step.ToString()),
                        new QuickListNameValue(StringTable.GetString(109714), timing.Window.ToString()),
                        new QuickListNameValue(StringTable.GetString(109747), timing.Offset.ToString())
            };

            ListView.Adapter = new QuickListAdapter(Activity, items);

            HideHud();
        }
        catch (Exception ex)
        {
            // The catch shows only the exception message.
            ShowError(ex.Message);
        }
    }
}
