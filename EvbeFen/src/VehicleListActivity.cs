/*
 * Presents a catalog tree from CatalogBuilder one level at a time, listing child nodes first and
 * entries after them. Tapping a child pushes it onto a static stack and redraws, and back pops one
 * level. Tapping an entry returns its Value as an Ok result and finishes. Because the stack is
 * static, the current level survives the activity being recreated, and it is trimmed back to the
 * root when the activity finishes.
 */
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using EvbeFen.Android;
using DrareTo.Droid;

[Activity (Label = "Choose vehicle")]
class VehicleListActivity : PresenterActivity
{
    /// <summary>
    /// Static, so the catalog is built once per process; the root stays at the bottom because
    /// nothing pops below one element.
    /// </summary>
    private static Stack<CatalogBuilder.CatalogNode> m_stack;
    private ListView m_list;
    private QuickListAdapter m_adapter;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        if (IsLaunchRedirected)
            return;

        SetContentView (Resource.Layout.choosevehicleactivity);

        SetActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

        m_list = FindViewById<ListView> (Resource.Id.VehicleList);


        if (m_stack == null)
        {
            var tree = new CatalogBuilder().BuildCatalog();
            m_stack = new Stack<CatalogBuilder.CatalogNode>();
            m_stack.Push(tree);
        }

        ShowNode();

        ((AdapterView)m_list).ItemClick += OnItemClick;
    }

    protected override void OnDestroy()
    {
        if (IsFinishing && m_stack != null)
        {
            // Popping down to one keeps the built root, so the next visit starts at the top
            // without rebuilding the catalog.
            while (m_stack.Count > 1)
                m_stack.Pop();
        }

        base.OnDestroy();
    }

    public override void OnBackPressed()
    {
        // A count of one means the root is showing, so back leaves the activity instead.
        if (m_stack.Count > 1)
        {
            m_stack.Pop();
            ShowNode();
            return;
        }
        base.OnBackPressed();
    }

    void ShowNode()
    {
        var item = m_stack.Peek();

        var list = new List<QuickListItem>();
        // Children must come before entries, because OnItemClick maps positions by that order.
        list.AddRange(item.Children.Select(x => new QuickListText(x.Name)));
        list.AddRange(item.Entries.Select(x => string.IsNullOrEmpty(x.Label)
            ? (QuickListItem)new QuickListText(x.Key)
            : new QuickListNameValue(x.Key, x.Label)));
        m_adapter = new QuickListAdapter(this, list.ToArray());
        m_list.Adapter = m_adapter;

        // An empty node name, such as an unnamed root, falls back to the default title.
        Title = !string.IsNullOrEmpty(item.Name) ? item.Name : "Choose vehicle";
    }

    void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var item = m_stack.Peek();

        if (e.Position < item.Children.Length)
        {
            var n = item.Children[e.Position];
            m_stack.Push(n);
            ShowNode();
        }
        else
        {
            // With 3 children and 2 entries, position 4 maps to Entries[1].
            var v = item.Entries[e.Position - item.Children.Length];

            var intent = new Intent();
            intent.PutExtra(ResourceText.GetString(850645), v.Value);
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
