/*
 * Shows the details of one package file as a list and offers delete and share actions from its
 * options menu. The caller sets FilePath before the view loads. ViewDidLoad then opens the archive
 * at that path, reads four text values from it plus the file's size, and hands the rows to a list
 * adapter. If any of that throws, the list is hidden and the bound text view shows a message
 * instead. Delete asks for confirmation, removes the file through LogFiles and pops this screen,
 * while share passes a ValueEntry for the same path to the inherited ShowFileOptions.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

internal class FileDetailsController : CloudUploadBase {

    private EvbeFen.Android.QuickListAdapter mAdapter;

    private Android.Widget.ListView mListView;

    private Android.Widget.TextView mFolderText;

    /// <summary>
    /// Path of the file on display; it must be set before ViewDidLoad, because PopulateDetails both
    /// opens it as an archive and builds a Java.IO.File from it.
    /// </summary>
    private string mFilePath;

    protected override int LayoutId {
        get {
            return Resource.Layout.list_screen;
        }
    }

    protected override int ToolbarId {
        get {
            return Resource.Id.screen_toolbar;
        }
    }

    protected override int OptionsMenuId {
        get {
            return Resource.Menu.file_actions;
        }
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)]
    private Android.Widget.ListView DetailsListView {
        get {
            return mListView;
        }

        set {
            mListView = value;
        }
    }

    [EvbeFen.Android.Viewtiful.Bind(Resource.Id.empty_text_view_2)]
    private Android.Widget.TextView FolderTextView {
        get {
            return mFolderText;
        }

        set {
            mFolderText = value;
        }
    }

    public string FilePath {
        get {
            return mFilePath;
        }

        set {
            mFilePath = value;
        }
    }

    public override void Init() {
        base.Init();

        // Set window title
        //
        Title = StringTable.GetString(92188);
    }

    public override void ViewDidLoad() {

        base.ViewDidLoad();

        // Apply insets padding to the list view
        //
        InsetsExtensions.SetInsetsPadding(DetailsListView, ViewFlags.Clickable | ViewFlags.Focusable | ViewFlags.Selectable);

        // On success the folder text view is hidden and the list stays visible; on any exception
        // the list is hidden and the text view, whose visibility is left unchanged, shows a
        // message.
        try {

            // Populate the results
            //
            PopulateDetails();

            // Hide current folder text view
            //
            FolderTextView.Visibility = Android.Views.ViewStates.Invisible;
        } catch (System.Exception ex) {

            System.Diagnostics.Trace.TraceError(StringTable.GetString(92194) + ex.Message);

            FolderTextView.Text = StringTable.GetString(92308);
            DetailsListView.Visibility = Android.Views.ViewStates.Invisible;
        }
    }

    public override bool OptionsItemSelected(Android.Views.IMenuItem item) {
        int id = item.ItemId;

        // Returning true marks the item as handled, so only unmatched ids reach the base
        // implementation.
        if (id == Resource.Id.menu_delete) {
            ShowConfirmDialog();
            return true;
        }

        if (id == Resource.Id.menu_share) {
            ShowOptions();
            return true;
        }

        return base.OptionsItemSelected(item);
    }

    // Populate the results
    //
    private void PopulateDetails() {
        List<EvbeFen.Android.QuickListItem> items = new List<EvbeFen.Android.QuickListItem>();

        // Add header
        //
        items.Add(new EvbeFen.Android.QuickListHeader(StringTable.GetString(92331)));

        // Add rows
        //
        using (PackageArchive archive = PackageArchive.OpenFileVerified(FilePath, StringTable.GetString(92353), 0, true)) {
            items.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(92402), archive.GetText(StringTable.GetString(94009)), null));

            items.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(94062), archive.GetText(StringTable.GetString(94096)), null));

            items.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(94088), archive.GetText(StringTable.GetString(94088)), null));

            items.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(93996), archive.GetText(StringTable.GetString(94068)), null));
        }

        Java.IO.File file = new Java.IO.File(FilePath);

        // Java's File.length() is never negative, so the cast to ulong keeps its value.
        string fileSize = SizeFormatter.Format((ulong)file.Length());
        items.Add(new EvbeFen.Android.QuickListNameValue(StringTable.GetString(94158), fileSize, null));

        // Rows end up as the header, four archive rows and the size row, in that order.
        mAdapter = new EvbeFen.Android.QuickListAdapter(Activity, items.ToArray());
        DetailsListView.Adapter = mAdapter;
    }

    private void ShowConfirmDialog() {
        AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
        // The positive button runs OnConfirmClicked; the negative button's empty delegate only
        // lets the dialog close.
        AndroidX.AppCompat.App.AlertDialog.Builder dialog = builder.SetMessage(StringTable.GetString(93757)).SetPositiveButton(StringTable.GetString(93881), OnConfirmClicked);
        string cancelText = StringTable.GetString(93898);

        dialog.SetNegativeButton(cancelText, delegate { }).Create().Show();
    }

    private void OnConfirmClicked(object sender, Android.Content.DialogClickEventArgs args) {
        // Builds the same entry shape as ShowOptions; if DeleteFile throws, the screen is not
        // popped.
        ValueEntry entry = new ValueEntry(FileKind.Delete2, FilePath, false);
        LogFiles.DeleteFile(entry);

        NavigationController.PopViewController(true);
    }

    private void ShowOptions() {
        // Passes the current FilePath with FileKind.Delete2 and false, matching the delete path.
        ValueEntry entry = new ValueEntry(FileKind.Delete2, FilePath, false);
        ShowFileOptions(entry);
    }
}
