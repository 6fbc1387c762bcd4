/*
 * Lists the dashboards held by DashboardFileStore. Each row shows the dashboard name and its
 * vehicle profile title, or "Invalid dashboard file" with the load error message. Tapping a valid
 * row opens DashboardFileDetailsActivity, and a nested multi-choice listener deletes or shares the
 * checked rows. The list is rebuilt from storage on create, on return from another activity and
 * after deletion, each time by LoadDashboardList followed by UpdateListDisplay, because the second
 * reads the adapter the first replaces. Each row carries a DashboardFileTag, so actions work on
 * the stored directory name rather than the shown text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;
using EvbeFen.XmlFiles;
using DrareTo.Droid;

[Activity(Label = "Dashboards")]
class DashboardFilesActivity : PresenterActivity
{
    ListView _dashboardList;
    /// <summary>
    /// Replaced on every reload; list positions index into it, so click and selection code must
    /// read the current instance.
    /// </summary>
    QuickListAdapter _itemsAdapter;

    protected ListView DashboardList { get => _dashboardList; set => _dashboardList = value; }

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When true, returns before any view is set up, so the list and adapter stay null.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.DashboardSelectScreen);

        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.LansavexToolbar));

        DashboardList = FindViewById<ListView>(Resource.Id.DashboardSelectScreen_DashboardList);
        FindViewById<LinearLayout>(Resource.Id.DashboardSelectScreen_HelpPrompts_LayoutGroup).Visibility = ViewStates.Invisible;

        // Must run before UpdateListDisplay, which reads _itemsAdapter.Count.
        LoadDashboardList();
        UpdateListDisplay();

        DashboardList.ItemClick += _dashboardList_ItemClick;
        DashboardList.SetMultiChoiceModeListener(new MultiChoiceModeListener(this));
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
        LoadDashboardList(); //Again to cover 'exit without save' situations...
        UpdateListDisplay();
    }

    public DashboardFilesActivity() : base() { }

    private void LoadDashboardList()
    {
        var dashboardNames = DashboardFileStore.GetDashboardDirectories();
        var listItems = new List<QuickListItem>();
        // Each directory name yields exactly one row: valid if loading and the profile lookup
        // succeed, invalid if a FileLoadException is thrown; any other exception leaves the
        // method.
        foreach (var dashboardName in dashboardNames)
        {
            try
            {
                var dashboard = DashboardFileStore.LoadDashboardFile(dashboardName);

                // XmlDashboardFile.VehicleId contains the vehicle ID, from which we can then get the vehicle name
                // (as a string)
                var vehicleName = EcuProfile.Create(dashboard.VehicleId).ProfileTitle;
                // The tag keeps the directory name, not dashboard.Name, because later actions pass
                // it back to DashboardFileStore.
                listItems.Add(new QuickListNameValue( dashboard.Name, vehicleName, new DashboardFileTag(dashboardName, true) ));
            }
            catch (FileLoadException ex)
            {
                Trace.TraceError("Failed to load Dashboard: {0}, {1}", dashboardName, ex.Message);
                // Add this to the list anyway as "Invalid", as long as its name is good.
                listItems.Add(new QuickListNameValue("Invalid dashboard file", ex.Message, new DashboardFileTag(dashboardName, false) ));
            }
        }
        // Array order fixes row order, so list position i is adapter element i.
        _itemsAdapter = new QuickListAdapter(this, listItems.ToArray());
        DashboardList.Adapter = _itemsAdapter;
    }

    private void UpdateListDisplay()
    {
        // Exactly one of the list and the empty text is visible: with zero dashboards only the
        // empty text shows.
        bool anyItemsToDisplay = _itemsAdapter.Count > 0;
        DashboardList.Visibility = anyItemsToDisplay ? ViewStates.Visible : ViewStates.Invisible;
        FindViewById<TextView>(Resource.Id.DashboardSelectScreen_EmptyText).Visibility = anyItemsToDisplay ? ViewStates.Invisible : ViewStates.Visible;
    }

    /// <summary>
    /// Tag stored on each list item: the dashboard file name and whether it loaded successfully.
    /// </summary>
    private readonly struct DashboardFileTag
    {
        public DashboardFileTag(string fileName, bool isValid)
        {
            this.FileName = fileName;
            this.IsValid = isValid;
        }
        public string FileName { get; }
        public bool IsValid { get; }
    }

    private void _dashboardList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // Every row built by LoadDashboardList carries a DashboardFileTag, so the cast back from
        // the tapped position holds.
        var tag = (DashboardFileTag)_itemsAdapter[e.Position].Tag;
        // Taps on invalid rows do nothing.
        if (tag.IsValid)
        {
            var intent = new Intent(this, typeof(DashboardFileDetailsActivity));
            // The extra carries the directory name, which the details screen receives under this
            // key.
            intent.PutExtra("DASHBOARD_TYPE", tag.FileName);
            StartActivityOnce(intent, 0);
        }
    }

    class MultiChoiceModeListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
    {
        /// <summary>
        /// Kept to reach the parent's list and adapter, which the listener reads but never replaces
        /// itself.
        /// </summary>
        private readonly DashboardFilesActivity _parent;

        private DashboardFilesActivity Parent { get => _parent; }

        public MultiChoiceModeListener(DashboardFilesActivity parent) => this._parent = parent;


        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_delete:
                    DeleteSelectedItems();
                    break;
                case Resource.Id.action_share:
                    ShareSelectedItems();
                    break;
            }
            // Selection mode ends after any menu click, including ids not handled above.
            mode.Finish();
            return true;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            MenuInflater inflater = mode.MenuInflater;
            inflater.Inflate(Resource.Menu.dashboards_multiselect_menu, menu);
            UpdateTitle(mode);
            return true;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
        }

        public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
        {
            UpdateTitle(mode);
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        private void UpdateTitle(ActionMode mode)
        {
            // The title reads the live checked count; with three rows checked it reads
            // "Dashboards: 3 selected". It is called on create and on each check change, so it
            // follows the selection.
            mode.Title = string.Format("Dashboards: {0} selected", Parent.DashboardList.CheckedItemCount);
        }

        private IEnumerable<QuickListItem> GetSelectedItems()
        {
            var dashboardList = Parent.DashboardList;
            var itemsAdapter = Parent._itemsAdapter;
            // Walks positions 0 to Count-1, keeps those checked and maps each back to its adapter
            // item.
            var allCheckedItems = Enumerable.Range(0, itemsAdapter.Count).Where((item) => dashboardList.IsItemChecked(item)).Select((i) => itemsAdapter[i]);

            // The array fixes the selection before deletion reloads the list and replaces the
            // adapter.
            return allCheckedItems.ToArray();
        }

        /// <summary>
        /// Deletes every checked row, invalid ones included, by directory name, then rebuilds and
        /// redisplays the list.
        /// </summary>
        private void DeleteSelectedItems()
        {
            foreach (var item in GetSelectedItems())
            {
                var dashboardFileTag = (DashboardFileTag)item.Tag;
                DashboardFileStore.DeleteDirectory(dashboardFileTag.FileName);
            }
            Parent.LoadDashboardList();
            Parent.UpdateListDisplay();
        }

        private void ShareSelectedItems()
        {
            var selectedItems = GetSelectedItems();
            if (selectedItems.Count() == 0)
                return;

            // Only valid rows are shared: with two rows checked and one invalid, one name is
            // passed on, and with none valid nothing is shared.
            var dashboardFiles = selectedItems
                .Select((item) => (DashboardFileTag)item.Tag)
                .Where((dashboardFileTag) => dashboardFileTag.IsValid)
                .Select((dashboardFileTag) => dashboardFileTag.FileName)
                .ToArray();

            if (dashboardFiles.Length == 0)
                return;

            FileShareHelper.ShareFiles(Parent, dashboardFiles);
        }
    }

}
