/*
 * Lists byte option values read from the current session as labeled rows and opens a detail screen
 * for the tapped one. Init casts the session to ValueSourceBase. ViewDidLoad reads the bytes once,
 * builds one row per byte in the same order and wires the click handler, or shows a message when
 * there is no source.
 */
using System.Linq;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class OptionListView : HudViewControllerBase
{
    /// <summary>
    /// Kept parallel to items, so row position n stands for options[n].
    /// </summary>
    private byte[] options;
    private QuickListItem[] items;

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    [Bind(Resource.Id.item_list)]
    private ListView List { get; set; }
    [Bind(Resource.Id.empty_text_view_2)]
    private TextView MessageText { get; set; }

    private ValueSourceBase Source { get; set; }

    public override void Init()
    {
        base.Init();
		
        Title = StringTable.GetString(112483);
        
        Source = (ValueSourceBase)SettingsManager.Instance.CurrentSession;
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(List, ViewFlags.NavigationBarBackground | ViewFlags.MainBackground | ViewFlags.Selectable);

        // A null session passes the cast in Init and reaches the message branch, where no click
        // handler is attached.
        if (Source != null)
        {
            options = Source.ReadBytes();
            
            PopulateList();
            List.ItemClick += OnItemClick;

            return;
        }

        List.Visibility = Android.Views.ViewStates.Gone;
        MessageText.Text = StringTable.GetString(112146);
        MessageText.Visibility = Android.Views.ViewStates.Visible;
    }

    private void PopulateList()
    {
        var listItems = options.Select(CreateItem).ToArray();

        items = listItems;
        
        List.Adapter = new QuickListAdapter(Activity, items);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs args)
    {
        // The position indexes options directly: with options {3, 7}, a tap on the second row
        // gives 7, titled GetLabel(7) and passed as SelectedIndex.
        var option = options[args.Position];
        var screen = new QuickListScreen2
        {
            Title = Source.GetLabel(option),
            SelectedIndex = option
        };

        NavigationController.PushViewController(screen, true);
    }

    private QuickListText CreateItem(byte value)
    {
        return new QuickListText(Source.GetLabel(value));
    }
}
