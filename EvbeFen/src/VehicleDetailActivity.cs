/*
 * Shows the details of one stored vehicle record and lets the user select, copy, rename, delete or
 * share it. Init loads the record for VehicleKey through BlockWriter and checks whether its
 * VehicleId matches the current vehicle's DisplayName. ViewDidLoad then builds a one-row list and
 * wires the button according to that check. Button, menu and dialog handlers write through
 * BlockWriter and report the outcome to the host through the Selected and Deleted events, passing
 * a vehicle key. VehicleKey must be set before Init, and Init must run before ViewDidLoad, which
 * reads the loaded record and the flag.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using System;

internal class VehicleDetailActivity : HudViewControllerBase {
    private DashboardFile vehicle;
    private bool isCurrentVehicle;
    /// <summary>
    /// Rows shown in the list; OnItemClick indexes this array by the clicked position, so it must
    /// be the same array given to the current adapter.
    /// </summary>
    private QuickListItem[] items;
    private EditText nameEditText;
    private View rootView;
    private ListView vehicleListView;
    private Button selectButton;
    private TextView messageTextView;
    /// <summary>
    /// Key used for loading, updating, deleting and sharing the record, and raised with Selected or
    /// Deleted.
    /// </summary>
    private string vehicleKey;

    protected override int LayoutId {
        get {
            return 2131427374;
        }
    }

    protected override int ToolbarId {
        get {
            return Resource.Id.screen_toolbar;
        }
    }

    protected override int OptionsMenuId {
        get {
            return 2131558402;
        }
    }

    [Bind(Resource.Id.content_view)]
    private View RootView {
        get {
            return rootView;
        }
        set {
            rootView = value;
        }
    }

    [Bind(Resource.Id.item_list)]
    private ListView VehicleListView {
        get {
            return vehicleListView;
        }
        set {
            vehicleListView = value;
        }
    }

    [Bind(Resource.Id.retry_button)]
    private Button SelectButton {
        get {
            return selectButton;
        }
        set {
            selectButton = value;
        }
    }

    [Bind(Resource.Id.empty_text_view_2)]
    private TextView MessageTextView {
        get {
            return messageTextView;
        }
        set {
            messageTextView = value;
        }
    }

    public string VehicleKey {
        get {
            return vehicleKey;
        }
        set {
            vehicleKey = value;
        }
    }

    public event EventHandler<string> Selected;

    public event EventHandler<string> Deleted;

    public override void Init() {
        base.Init();
        Title = StringTable.GetString(129558);
        vehicle = BlockWriter.Load(VehicleKey);
        // Computed once here, so the button's behaviour does not change if the current vehicle
        // changes while the screen is open.
        isCurrentVehicle = vehicle.VehicleId == SettingsManager.Instance.CurrentVehicle.DisplayName;
    }

    public override void ViewDidLoad() {
        base.ViewDidLoad();
        InsetsExtensions.SetWindowInsetsListener(RootView, new ApplyWindowInsetsCompat(OnApplyWindowInsets));
        RefreshList();
        // For the current vehicle the button raises Selected with this key. Otherwise it creates a
        // new record from this one and shows the message view.
        if (isCurrentVehicle)
         {
            SelectButton.Text = StringTable.GetString(129657);
            SelectButton.Click += OnSelectClick;
            MessageTextView.Visibility = ViewStates.Gone;
        }
        else {
            SelectButton.Text = StringTable.GetString(129699);
            SelectButton.Click += OnCreateClick;
            MessageTextView.Visibility = ViewStates.Visible;
        }
        VehicleListView.ItemClick += OnItemClick;
    }

    /// <summary>
    /// Returns true for delete and share to mark the item handled; any other item goes to the base
    /// class.
    /// </summary>
    public override bool OptionsItemSelected(IMenuItem item) {
        var itemId = item.ItemId;
        if (itemId == Resource.Id.menu_delete)
         {
            ConfirmDelete();
            return true;
        }
        if (itemId == Resource.Id.menu_share)
         {
            ShareVehicle();
            return true;
        }
        return base.OptionsItemSelected(item);
    }

    /// <summary>
    /// Rebuilds both the array and the adapter, so after a rename the row shows the new name. The
    /// row's tag is the same string as its label.
    /// </summary>
    private void RefreshList() {
        items = new[]
        {
            new QuickListNameValue(StringTable.GetString(129289), vehicle.Name, StringTable.GetString(129289))
        };
        VehicleListView.Adapter = new QuickListAdapter(Activity, items);
    }

    private void OnSelectClick(object sender, EventArgs e) {
        if (Selected == null)
         {
            return;
        }
        Selected(this, VehicleKey);
    }

    private void OnCreateClick(object sender, EventArgs e) {
        // The record is created before subscribers are checked, so it exists even when nobody
        // handles Selected.
        var newVehicleKey = BlockWriter.Create(VehicleKey, SettingsManager.Instance.CurrentVehicle.DisplayName);
        if (Selected == null)
         {
            return;
        }
        Selected(this, newVehicleKey);
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e) {
        var tag = (string) items[e.Position].Tag;
        if (tag == StringTable.GetString(129345))
         {
            ShowRenameDialog();
        }
    }

    /// <summary>
    /// Deletion happens only through the positive button; the negative handler does nothing, so the
    /// dialog just closes.
    /// </summary>
    private void ConfirmDelete() {
        new AlertDialog.Builder(Activity)
            .SetMessage(StringTable.GetString(129404))
            .SetPositiveButton(StringTable.GetString(129390), OnDeleteConfirmed)
            .SetNegativeButton(StringTable.GetString(129383), (s, e) => { })
        .Create()
        .Show();
    }

    private void OnDeleteConfirmed(object sender, DialogClickEventArgs e) {
        // The record is removed before Deleted is raised, so handlers see it already gone.
        BlockWriter.Delete(VehicleKey);
        if (Deleted == null)
         {
            return;
        }
        Deleted(this, VehicleKey);
    }

    private void ShareVehicle() {
        ReportSharer.ShareFile(Activity, VehicleKey);
    }

    private void ShowRenameDialog() {
        // A new EditText is made for each dialog and kept in a field so OnRenameConfirmed can read
        // its text. With SetCancelable(false), only the two buttons close the dialog.
        nameEditText = new EditText(Activity);
        var builder = new AlertDialog.Builder(Activity);
        nameEditText.InputType = Android.Text.InputTypes.ClassText;
        nameEditText.Text = vehicle.Name;
        builder
            .SetTitle(StringTable.GetString(129450))
            .SetCancelable(false)
            .SetView(nameEditText)
            .SetPositiveButton(StringTable.GetString(129440), OnRenameConfirmed)
            .SetNegativeButton(StringTable.GetString(129501), (s, e) => { })
        .Show();
    }

    private void OnRenameConfirmed(object sender, DialogClickEventArgs e) {
        // The name is changed on the loaded record, persisted under the same key, and then the
        // list is rebuilt.
        vehicle.Name = nameEditText.Text;
        BlockWriter.Update(VehicleKey, vehicle);
        RefreshList();
    }

    /// <summary>
    /// Applies system-bar and cutout insets as padding, with the top always set to 0. For example,
    /// right 48 and bottom 96 give the root (0,0,48,0) and the list (0,0,0,96). Returning Consumed
    /// keeps child views from receiving the insets.
    /// </summary>
    private AndroidX.Core.View.WindowInsetsCompat OnApplyWindowInsets(View view, AndroidX.Core.View.WindowInsetsCompat insets) {
        var types = AndroidX.Core.View.WindowInsetsCompat.Type.SystemBars() | AndroidX.Core.View.WindowInsetsCompat.Type.DisplayCutout();
        var bars = insets.GetInsets(types);
        RootView.SetPadding(bars.Left, 0, bars.Right, 0);
        VehicleListView.SetPadding(0, 0, 0, bars.Bottom);
        return AndroidX.Core.View.WindowInsetsCompat.Consumed;
    }
}
