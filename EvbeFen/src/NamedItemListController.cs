/*
 * Shows a one-row list screen for a single stored DashboardFile picked by ItemKey, and lets the
 * user rename, delete or share it. ViewDidLoad loads the record, hooks row clicks and builds the
 * list, so ItemKey must be set before the view loads. Tapping the name row opens a rename dialog
 * that saves under the same key and rebuilds the list. The menu's delete action removes the stored
 * entry and pops this screen; share passes only the key on.
 */
using System.Text;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using AndroidX.AppCompat.App;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class NamedItemListController : HudViewControllerBase
{
    DashboardFile item;
    QuickListAdapter adapter;
    EditText nameEditText;
    [Bind(Resource.Id.item_list)] protected ListView ItemListView { get; set; }
    public string ItemKey { get; set; }

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    protected override int OptionsMenuId => Resource.Menu.file_actions;
    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(86789);
    }
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ItemListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // The loaded record is held in a field so that RefreshList and the rename dialog can both
        // use it.
        item = BlockWriter.Load(ItemKey);
        ItemListView.ItemClick += OnServerClick;
        RefreshList();
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        // Inside this method the parameter item hides the DashboardFile field, so item here means
        // the menu item.
        var id = item.ItemId;

        if (id == Resource.Id.menu_share)
        {
            ShareItem();
            return true;
        }
        if (id == Resource.Id.menu_delete)
        {
            DeleteServer();
            return true;
        }

        // Menu ids not handled above go to the base class.
        return base.OptionsItemSelected(item);

    }

    private void RefreshList()
    {
        // The row's tag is the same string as its label, and OnServerClick compares against that
        // string to choose the action.
        var mitems = new QuickListItem[]{
            new QuickListNameValue(StringTable.GetString(86964), item.Name, StringTable.GetString(86964))
        };
        adapter = new QuickListAdapter(Activity, mitems);
        ItemListView.Adapter = adapter;
    }

    private void OnServerClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var tag = (string)adapter[e.Position].Tag;

        if (tag == StringTable.GetString(86964))
        {
            EditName();
        }
    }

    private void EditName()
    {
        // The edit box is kept in a field so the positive-button handler can read the text the
        // user typed.
        nameEditText = new EditText(Activity) { InputType = Android.Text.InputTypes.ClassText };
        nameEditText.Text = item.Name;
        new AlertDialog.Builder(Activity)
        .SetTitle(StringTable.GetString(86058))
        .SetCancelable(false)
        .SetView(nameEditText)
        .SetPositiveButton(StringTable.GetString(86192), (s, e) => {
            item.Name = nameEditText.Text;
            // Saving under the unchanged key overwrites the entry. RefreshList then builds a new
            // adapter so the list shows the new name.
            BlockWriter.Save(ItemKey, item);
            RefreshList();
        })
        .SetNegativeButton(StringTable.GetString(86212), (s, e) => { })
        .Show();
    }

    private void DeleteServer()
    {
        var dbox = new AlertDialog.Builder(Activity);
        dbox.SetMessage(StringTable.GetString(86269))
        .SetPositiveButton(StringTable.GetString(86250), (s, e) =>
        {
            BlockWriter.Delete(ItemKey);
            // After the stored entry is deleted, this screen is popped with animation.
            NavigationController.PopViewController(true);
        })
        .SetNegativeButton(StringTable.GetString(87905), (s, e) => { })
        .Create()
        .Show();
    }

    private void ShareItem()
    {
        ReportSharer.ShareFile(Activity, ItemKey);
    }
}
