/*
 * Shows one folder of a path tree as a list and moves through the tree by pushing a new instance
 * for each subfolder. Init builds the root tree only when no Page was set beforehand, and
 * ViewDidLoad lists the folder's subfolders first, then its leaves. Tapping a leaf raises
 * ItemSelected with the leaf's value. Each pushed child forwards its ItemSelected to its parent,
 * so a selection deep in the tree reaches the listener of the first controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using Newtonsoft.Json;

internal class MenuListController : HudViewControllerBase
{
    #region Initialization

    protected override int LayoutId
    {
        get { return Resource.Layout.list_screen; }
    }

    protected override int ToolbarId
    {
        get { return Resource.Id.screen_toolbar; }
    }

    [Bind(Resource.Id.item_list)]
    ListView ListView { get; set; }

    protected PathTreeBuilder.PathNode Page { get; set; }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

        FillListViewContent();

        ListView.ItemClick += OnListItemClick;
    }

    public event EventHandler<string> ItemSelected;

    public override void Init()
    {
        base.Init();
        if (Page == null)
        {
            var loader = new PathTreeBuilder();
            Page = loader.Build();
        }
        // A page with no name, such as the root, takes its title from the string table instead.
        Title = string.IsNullOrEmpty(Page.Name) ? StringTable.GetString(88603) : Page.Name;
    }

    void FillListViewContent()
    {
        var listItems = new List<QuickListItem>();
        listItems.AddRange(Page.Children.Select(p => new QuickListText(p.Name)));
        // A leaf with a note shows its key and note as a two-part row, and a leaf without one
        // shows only its key.
        listItems.AddRange(Page.Leaves.Select<PathTreeBuilder.LeafEntry, QuickListItem>(p =>
        {
            if (String.IsNullOrEmpty(p.Note))
                return new QuickListText(p.Key);

            return new QuickListNameValue(p.Key, p.Note);
        }));

        ListView.Adapter = new QuickListAdapter(Activity, listItems.ToArray());
    }

    void OnListItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        if (e.Position < Page.Children.Length)
        {
            var folderPos = e.Position;

            var controller = new MenuListController();
            controller.ItemSelected += OnResolvedSameClass;

            // The child's page is set before the push, so its Init shows that folder, not the root.
            controller.Page = Page.Children[folderPos];
            NavigationController.PushViewController(controller, true);
        }
        else
        {
            // Rows after the folders are leaves, so with 3 children, position 5 maps to leaf index
            // 2.
            int filePos = (e.Position - Page.Children.Length);
            string value = Page.Leaves[filePos].Value;

            var ev = ItemSelected;
            if (ev != null)
                ev(this, value);
        }
    }

    /// <summary>
    /// Raises the event again with this controller as the sender, passing the value up one level.
    /// </summary>
    void OnResolvedSameClass(object sender, string value)
    {
        var ev = ItemSelected;
        if (ev != null)
            ev(this, value);
    }

    #endregion
}
