/*
 * Shows one module's trouble codes as code/description rows, or a message in place of the list.
 * The caller must set Module before Init, which reads its descriptor for the title. ViewDidLoad
 * builds the adapter from Module.Dtcs, asking the current session to describe each code, then
 * chooses whether the list or the message is visible.
 */
using System.Collections.Generic;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class DtcListView : HudViewControllerBase
{
    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    [Bind(Resource.Id.item_list)]
    private ListView List { get; set; }
    [Bind(Resource.Id.empty_text_view_2)]
    private TextView MessageText { get; set; }

    /// <summary>
    /// Direct cast of the shared current session, so a session of another type throws here.
    /// </summary>
    private TroubleCodeService Session => (TroubleCodeService)SettingsManager.Instance.CurrentSession;
    
    public TroubleCodeService.LoadResult Module { get; set; }

    public override void Init()
    {
        base.Init();
        Title = Module.Descriptor.Name;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(List, ViewFlags.NavigationBarBackground | ViewFlags.MainBackground | ViewFlags.Selectable);
        Reload();
    }
    
    private void UpdateMessage()
    {
        string isvalidtrimtim = null;
		
        // Status None is checked first, so its message wins without looking at the code count.
        if (Module.Status == TroubleCodeService.LoadStatus.None)
        {
            isvalidtrimtim = StringTable.GetString(110842);
        }
        else if (Module.Dtcs.Length == 0)
        {
            isvalidtrimtim = StringTable.GetString(112478);
        }
        
        // Exactly one of the list and the message view ends up visible.
        if (isvalidtrimtim != null)
        {
            List.Visibility = Android.Views.ViewStates.Gone;
            MessageText.Visibility = Android.Views.ViewStates.Visible;
            MessageText.Text = isvalidtrimtim;
        }
        else
        {
            List.Visibility = Android.Views.ViewStates.Visible;
            MessageText.Visibility = Android.Views.ViewStates.Gone;
        }
    }
    
    private void Reload()
    {
        PopulateList();
        UpdateMessage();
    }
    
    private void PopulateList()
    {
        var sessiondata = Session;

        // A null Dtcs array yields an empty adapter instead of failing.
        var count = Module.Dtcs?.Length ?? 0;

        QuickListItem[] items = new QuickListItem[count];

        for (var n = 0; n < items.Length; n++)
        {
            var troublecode = Module.Dtcs[n];
            var dtccode = troublecode.ToString();
            // Each description is resolved against the module descriptor, and row n matches
            // Dtcs[n].
            var dtcname = sessiondata.DescribeCode(Module.Descriptor, troublecode);
            items[n] = new QuickListNameValue(dtccode, dtcname);
        }
        
        List.Adapter = new QuickListAdapter(Activity, items);
    }
}
