/*
 * Shows a list of details about the file at FilePath and lets the user delete that file.
 * ViewDidLoad calls LoadFileInfo, which opens the file as a PackageArchive, reads its named
 * entries into list rows, adds the on-disk size, and binds the rows to the list view. If anything
 * throws, the list is hidden and an error message is shown instead. The delete menu action asks
 * for confirmation, then deletes the file and pops this page off the navigation stack. FilePath
 * must be set before the view loads.
 */
using System; using System.Linq; using System.Collections.Generic; using OxyPlot; using OxyPlot.Axes; using OxyPlot.Series; using System.Text; using System.Runtime.InteropServices; using System.Threading; using AndroidX.AppCompat.App; using Android.Content; using Android.Runtime; using Android.Views; using Android.OS; using Android.Content.PM; using Android.Views.Animations; using Android.Widget;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using EvbeFen;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
internal class EvbeFenFileDetailsPage : HudViewControllerBase
{
    private QuickListAdapter infoAdapter;
    private ListView infoListView;
    private TextView errorTextView;
    private string filePath;
    private bool hideOptionsMenu;
    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;
    protected override int OptionsMenuId => Resource.Menu.delete_action;
    [Bind(Resource.Id.item_list)]
    private ListView InfoListView { get => infoListView; set => infoListView = value; }
    [Bind(Resource.Id.empty_text_view_2)]
    private TextView ErrorTextView { get => errorTextView; set => errorTextView = value; }
    public string FilePath { get => filePath; set => filePath = value; }
    /// <summary>
    /// When true, CreateOptionsMenu returns false without calling the base, so the delete action
    /// never appears.
    /// </summary>
    public bool HideOptionsMenu { get => hideOptionsMenu; set => hideOptionsMenu = value; }
    public override void Init()
    {
        base.Init();
        Title = "Rom Info";
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();
        InsetsExtensions.SetInsetsPadding(InfoListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // Any exception from opening or reading the archive, including a date that ParseDate
        // cannot parse, lands in the catch. The error text is hidden only when loading succeeds.
        try
        {
            LoadFileInfo();
            ErrorTextView.Visibility = ViewStates.Invisible;
        }
        catch (Exception ex)
        {
            Trace.TraceError("Failed to display rom info: " + ex.Message);
            InfoListView.Visibility = ViewStates.Invisible;
            ErrorTextView.Text = "Failed to display rom info.";
        }
    }

    public override bool CreateOptionsMenu(IMenu menu) => !HideOptionsMenu && base.CreateOptionsMenu(menu);

    public override bool OptionsItemSelected(IMenuItem item)
    {
        int itemId = item.ItemId;
        if (itemId == Resource.Id.menu_delete)
        {
            ShowDeleteConfirmation();
            return true;
        }
        return base.OptionsItemSelected(item);
    }

    /// <summary>
    /// Rows are built in this order: header, Name (only if non-empty), Serial, Date Created,
    /// Comment (only if non-empty), Claim Count (only if present), File Size.
    /// </summary>
    private void LoadFileInfo()
    {
        List<QuickListItem> quickListItemList = new List<QuickListItem>();
        quickListItemList.Add((QuickListItem)new QuickListHeader("File"));
        Java.IO.File file;
        // The archive is disposed at the end of this block, before the file size is read from
        // disk.
        using (PackageArchive tunesFile = PackageArchive.OpenFileVerified(FilePath, "Tunes Info", 0, true))
        {
            string str1 = tunesFile.GetText("Name");
            if (str1 != "")
                quickListItemList.Add((QuickListItem)new QuickListNameValue("Name", str1, null));
            quickListItemList.Add((QuickListItem)new QuickListNameValue("Serial", tunesFile.GetText("Serial"), null));
            // Comment is read before Date Created but added after it, so the row order differs
            // from the read order.
            string str2 = tunesFile.GetText("Comment");
            quickListItemList.Add((QuickListItem)new QuickListNameValue("Date Created", ParseDate(tunesFile.GetText("Date Created")).ToString(), null));
            if (str2 != "")
                quickListItemList.Add((QuickListItem)new QuickListNameValue("Comment", str2, null));
            if (tunesFile.TryGetBytes("Claim Count", out byte[] claimCountBytes))
            {
                // Reads four bytes from offset 0 as little-endian, so the bytes 01 00 00 00 give
                // 1.
                uint num = EndianBitConverter.ToUInt32(claimCountBytes, Endian.Little, 0);
                quickListItemList.Add((QuickListItem)new QuickListNameValue("Claim Count", num.ToString(), null));
            }
        }
        file = new Java.IO.File(FilePath);
        // Length() returns a long, which is cast to ulong for the formatter.
        string str = SizeFormatter.FormatSize((ulong)file.Length());
        quickListItemList.Add((QuickListItem)new QuickListNameValue("File Size", str, null));
        QuickListAdapter quickListAdapter = new QuickListAdapter(Activity, quickListItemList.ToArray());
        infoAdapter = quickListAdapter;
        InfoListView.Adapter = (IListAdapter)infoAdapter;
    }

    private void ShowDeleteConfirmation()
    {
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity).SetMessage("Are you sure you want to delete this ROM file?")
            .SetPositiveButton("Yes", new EventHandler<DialogClickEventArgs>(OnDeleteConfirmed));
        string str = "No";
        // The empty handler leaves the file untouched; the dialog just closes.
        builder.SetNegativeButton(str, (sender, e) => { }).Create().Show();
    }

    private void OnDeleteConfirmed(object sender, DialogClickEventArgs e) // Yes button code
    {
        // The file is deleted before the page is popped, and the pop is animated.
        LogFiles.DeleteFile(new ValueEntry(FileKind.Rom, FilePath, false));
        this.NavigationController.PopViewController(true);
    }

    /// <summary>
    /// RoundtripKind keeps the kind the string implies: a trailing "Z" gives a Utc DateTime, and no
    /// zone marker gives Unspecified. Text that is not a date throws.
    /// </summary>
    private static DateTime ParseDate(string time) =>
        DateTime.Parse(time, (IFormatProvider)CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
}
