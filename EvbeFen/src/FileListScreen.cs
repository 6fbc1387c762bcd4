/*
 * Lists the saved files returned by BlockWriter. Each file is loaded to show its name and the
 * summary from EcuProvider, or shown as an error row if loading throws FileLoadException.
 * ViewDidLoad builds the list, switches between the list and the empty label, hooks row taps and
 * installs the multi-choice callback. Tapping a loaded row opens NamedItemListController for that
 * path, and the action mode deletes or shares the checked files. The adapter field is shared by
 * all of these and replaced on every refresh, so RefreshList must run before UpdateEmptyView or
 * any handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class FileListScreen : HudViewControllerBase
{
    /// <summary>
    /// Null until the first RefreshList and replaced by each later one, so readers always see the
    /// rows of the latest rebuild.
    /// </summary>
    private QuickListAdapter adapter;

    private ListView fileListView;

    private TextView emptyLabel;

    private LinearLayout statusLayout;

    private TextView statusLabel;

    /// <summary>
    ///     Gets the layout defined in XML
    /// </summary>
    protected override int LayoutId => Resource.Layout.list_screen;

    /// <summary>
    ///     Gets the identifier used for the toolbar, if one is in use
    /// </summary>
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    protected ListView FileList
    {
        get
        {
            return this.fileListView;
        }

        set
        {
            this.fileListView = value;
        }
    }

    [Bind(Resource.Id.empty_text_view_2)]
    private TextView EmptyLabel
    {
        get
        {
            return this.emptyLabel;
        }

        set
        {
            this.emptyLabel = value;
        }
    }

    [Bind(Resource.Id.list_progress_panel)]
    private LinearLayout StatusLayout
    {
        get
        {
            return this.statusLayout;
        }

        set
        {
            this.statusLayout = value;
        }
    }

    [Bind(Resource.Id.list_status_text)]
    private TextView StatusLabel
    {
        get
        {
            return this.statusLabel;
        }

        set
        {
            this.statusLabel = value;
        }
    }

    /// <summary>
    /// Stored as each row's Tag so that handlers can recover the file path. IsLoaded is false for
    /// rows built from a failed load; those rows can't be opened or shared but can still be
    /// deleted.
    /// </summary>
    private struct ListItemTag
    {
        private readonly string path;

        private readonly bool isLoaded;

        public readonly string Path => this.path;

        public readonly bool IsLoaded => this.isLoaded;

        public ListItemTag(string path, bool isLoaded)
        {
            this.path = path;
            this.isLoaded = isLoaded;
        }
    }

    /// <summary>
    /// Runs the contextual action mode for checked rows, reading checked states from the owner's
    /// FileList and rows from the owner's current adapter.
    /// </summary>
    private class MultiChoiceModeCallback : Java.Lang.Object, global::Android.Widget.AbsListView.IMultiChoiceModeListener, global::Android.Views.ActionMode.ICallback, global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
    {
        private readonly FileListScreen owner;

        private FileListScreen Owner => this.owner;

        public MultiChoiceModeCallback(FileListScreen owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Any other item id does nothing, but Finish still runs, so the action mode always ends
        /// after a menu tap.
        /// </summary>
        public bool OnActionItemClicked(global::Android.Views.ActionMode mode, global::Android.Views.IMenuItem item)
        {
            int itemId = item.ItemId;
            if (itemId == Resource.Id.menu_delete)
            {
                this.DeleteCheckedItems();
            }
            else if (itemId == Resource.Id.menu_share)
            {
                this.ShareCheckedItems();
            }

            mode.Finish();
            return true;
        }

        public bool OnCreateActionMode(global::Android.Views.ActionMode mode, global::Android.Views.IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.file_actions, menu);
            this.UpdateTitle(mode);
            return true;
        }

        public void OnDestroyActionMode(global::Android.Views.ActionMode mode)
        {
        }

        /// <summary>
        /// Recomputes the title on every toggle, so the shown count tracks the current selection.
        /// </summary>
        public void OnItemCheckedStateChanged(global::Android.Views.ActionMode mode, int position, long id, bool isChecked)
        {
            this.UpdateTitle(mode);
        }

        public bool OnPrepareActionMode(global::Android.Views.ActionMode mode, global::Android.Views.IMenu menu)
        {
            return true;
        }

        private void UpdateTitle(global::Android.Views.ActionMode mode)
        {
            mode.Title = string.Format(StringTable.GetString(93384), this.Owner.FileList.CheckedItemCount);
        }

        /// <summary>
        /// Tests every position from 0 to Count-1 and keeps the checked ones. For example, with 5
        /// rows and positions 1 and 3 checked, it returns those two items. ToArray fixes the result
        /// before any deletion changes the list.
        /// </summary>
        private IEnumerable<QuickListItem> GetCheckedItems()
        {
            ListView list = this.Owner.FileList;
            QuickListAdapter adapter = this.Owner.adapter;
            return (from index in Enumerable.Range(0, adapter.Count)
                where list.IsItemChecked(index)
                select adapter[index]).ToArray();
        }

        /// <summary>
        /// Deletes every checked file, including failed-load rows, and then rebuilds the adapter
        /// and the empty view from disk.
        /// </summary>
        private void DeleteCheckedItems()
        {
            QuickListAdapter adapter = this.Owner.adapter;
            IEnumerable<QuickListItem> source = this.GetCheckedItems();
            using (IEnumerator<QuickListItem> enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    QuickListItem quickListItem = enumerator.Current;
                    // The cast relies on every row having been built by RefreshList with a
                    // ListItemTag.
                    BlockWriter.DeleteFile(((ListItemTag)quickListItem.Tag).Path);
                }
            }

            this.Owner.RefreshList();
            this.Owner.UpdateEmptyView();
        }

        /// <summary>
        /// Shares only rows that loaded. For example, with 3 rows checked and one of them failed, 2
        /// paths are passed on. It returns without sharing if nothing is checked or every checked
        /// row failed.
        /// </summary>
        private void ShareCheckedItems()
        {
            IEnumerable<QuickListItem> source = this.GetCheckedItems();
            if (source.Count() == 0)
            {
                return;
            }

            string[] array = source.Select((QuickListItem item) => (ListItemTag)item.Tag).Where((ListItemTag tag) => tag.IsLoaded).Select((ListItemTag tag) => tag.Path).ToArray();
            if (array.Length == 0)
            {
                return;
            }

            ReportSharer.ShareFiles(this.Owner.Activity, array);
        }
    }

    public override void Init()
    {
        base.Init();
        this.Title = StringTable.GetString(93471);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        // Pads the list for the left and right insets.
        InsetsExtensions.SetInsetsPadding(this.FileList, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // The progress panel starts hidden, and no code in this class shows it again.
        this.StatusLayout.Visibility = ViewStates.Invisible;
        // RefreshList has to come first because UpdateEmptyView reads the adapter it creates.
        this.RefreshList();
        this.UpdateEmptyView();
        this.FileList.ItemClick += new global::System.EventHandler<global::Android.Widget.AdapterView.ItemClickEventArgs>(this.OnItemClick);
        this.FileList.SetMultiChoiceModeListener(new MultiChoiceModeCallback(this));
    }

    /// <summary>
    ///     Refreshes the file list
    /// </summary>
    private void RefreshList()
    {
        // Builds exactly one row per path, in the order GetFilePaths gives. A FileLoadException
        // becomes an error row keyed to the same path, so one bad file doesn't stop the rest from
        // listing. Other exception types are not caught here.
        string[] paths = BlockWriter.GetFilePaths();
        List<QuickListItem> items = new List<QuickListItem>();
        foreach (string path in paths)
        {
            try
            {
                DashboardFile file = BlockWriter.LoadFile(path);
                string summary = EcuProvider.Create(file.VehicleId).Summary;
                items.Add(new QuickListNameValue(file.Name, summary, new ListItemTag(path, true)));
            }
            catch (FileLoadException exception)
            {
                Trace.TraceError(StringTable.GetString(93629) + path + StringTable.GetString(93293) + exception.Message);
                items.Add(new QuickListNameValue(StringTable.GetString(93290), exception.Message, new ListItemTag(path, false)));
            }
        }

        // Builds a new adapter on each refresh instead of updating the old one.
        this.adapter = new QuickListAdapter(this.Activity, items.ToArray());
        this.FileList.Adapter = this.adapter;
    }

    /// <summary>
    ///     Causes the ListView to be hidden when there are no items in it
    /// </summary>
    private void UpdateEmptyView()
    {
        // With a count of zero, the list is hidden and the empty label shown; otherwise the
        // reverse. Invisible keeps each view's layout space.
        bool hasItems = this.adapter.Count != 0;
        this.FileList.Visibility = hasItems ? ViewStates.Visible : ViewStates.Invisible;
        this.EmptyLabel.Text = StringTable.GetString(93282);
        this.EmptyLabel.Visibility = hasItems ? ViewStates.Invisible : ViewStates.Visible;
    }

    private void OnItemClick(object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
    {
        // Only loaded rows open anything; taps on failed rows are ignored. The row's path becomes
        // the ItemKey of the pushed controller.
        ListItemTag tag = (ListItemTag)this.adapter[e.Position].Tag;
        if (tag.IsLoaded)
        {
            NamedItemListController controller = new NamedItemListController { ItemKey = tag.Path };
            NavigationController.PushViewController(controller, true);
        }
    }
}
