/*
 * Shows one file's key/value configuration as a list: its comment, its other entries and the
 * file's size on disk. Init builds configFile from FilePath, so FilePath must be set before Init
 * runs. ViewDidLoad then shows either the list or a placeholder text, depending on whether that
 * construction succeeded. Tapping the comment row opens an edit dialog, and saving writes the
 * value back, saves the file and rebuilds the list. The menu_edit item asks before deleting the
 * file and leaving the screen, and menu_comment opens the shared file options.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;
using Diag = System.Diagnostics;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

class FileCommentActivity : CloudUploadBase
{
    /// <summary>
    /// Key of the comment in configFile.Values; it is also the tag that marks the comment row for
    /// OnItemClick.
    /// </summary>
    const string CommentKey = "Comment";
    /// <summary>
    /// Stays null when the ConfigFile constructor throws in Init; ViewDidLoad and
    /// PrepareOptionsMenu branch on that.
    /// </summary>
    ConfigFile configFile;

    QuickListAdapter adapter;
    /// <summary>
    /// Kept in a field so OnSaveComment can read the text typed into the dialog that EditComment
    /// opened.
    /// </summary>
    EditText commentEdit;

    protected override int LayoutId => Resource.Layout.comment;
    protected override int ToolbarId => Resource.Id.toolbar;
    protected override int OptionsMenuId => Resource.Menu.comment_menu;

    ListView commentList;

    TextView datalessText;

    [Bind(Resource.Id.comment_list)]
    ListView CommentList { get => commentList; set => commentList = value; }

    [Bind(Resource.Id.comment_dataless)]
    TextView DatalessText { get => datalessText; set => datalessText = value; }

    string filePath;
    public string FilePath { get => filePath; set => filePath = value; }

    public override void Init()
    {
        base.Init();

        Title = "View Log Comment";

        // A failure here is only traced; the screen then shows "Comment not available" instead of
        // the list.
        try
        {
            configFile = new ConfigFile(FilePath);
        }
        catch (Exception ex)
        {
            Diag::Trace.TraceError("Failed to create LogVsn: " + ex.Message);
        }
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(CommentList, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

        if (configFile != null)
        {
            LoadItems();

            // The handler is attached only when configFile exists, because EditComment and
            // OnSaveComment dereference it.
            CommentList.ItemClick += OnItemClick;

            DatalessText.Visibility = ViewStates.Invisible;
        }
        else
        {
            DatalessText.Text = "Comment not available";

            CommentList.Visibility = ViewStates.Invisible;
        }
    }

    public override bool PrepareOptionsMenu(IMenu menu)
    {
        menu.FindItem(Resource.Id.menu_comment).SetVisible(configFile != null);

        return true;
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        int itemId = item.ItemId;

        if (itemId == Resource.Id.menu_edit)
        {
            ConfirmDelete();

            return true;
        }
        else if (itemId == Resource.Id.menu_comment)
        {
            ShowOptions();

            return true;
        }

        return base.OptionsItemSelected(item);
    }

    private void LoadItems()
    {
        string sizeText = null;

        var items = new List<QuickListItem>();

        string comment;

        // A missing key and an empty value both display as "No comment"; that text goes only into
        // the list, never into configFile.
        if (!configFile.Values.TryGetValue(CommentKey, out comment))
            comment = "";

        if (comment == "")
            comment = "No comment";

        items.Add(new QuickListHeader(CommentKey));

        items.Add(new QuickListTextLarge(comment, CommentKey));

        items.Add(new QuickListHeader("Command"));

        // Other entries follow the dictionary's enumeration order; blank keys and the comment key
        // are skipped, and each value passes through LogFiles.FormatDate.
        foreach (var entry in configFile.Values)
        {
            if (!string.IsNullOrWhiteSpace(entry.Key))
            {
                if (entry.Key != CommentKey)
                {
                    string value = LogFiles.FormatDate(entry.Key, entry.Value);

                    items.Add(new QuickListNameValue(entry.Key, value, null));
                }
            }
        }

        // The size is read from disk each time the list is built.
        var file = new Java.IO.File(FilePath);

        sizeText = SizeFormatter.FormatByteSize((ulong)file.Length());

        items.Add(new QuickListNameValue("Size", sizeText, null));

        // Each call builds a new adapter and replaces the old one, which is how a saved comment
        // shows up in the list.
        adapter = new QuickListAdapter(Activity, items.ToArray());

        CommentList.Adapter = adapter;
    }

    private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        var item = adapter[e.Position];

        if ((string)item.Tag == CommentKey)
            EditComment();
    }

    private void ConfirmDelete()
    {
        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

        builder.SetMessage("Delete comment?").SetPositiveButton("Delete", OnDeleteConfirmed).SetNegativeButton("Cancel", delegate { }).Create().Show();
    }

    private void OnDeleteConfirmed(object sender, DialogClickEventArgs e)
    {
        // The screen is popped after deleting because it only describes this file.
        LogFiles.DeleteFile(new ValueEntry(FileKind.Log, FilePath, false));

        NavigationController.PopViewController(true);
    }

    private void ShowOptions()
    {
        ValueEntry entry = new ValueEntry(FileKind.Log, FilePath, false);

        ShowFileOptions(entry);
    }

    private void EditComment()
    {
        string comment;

        // The editor starts from the stored value, which is empty when absent, not from the "No
        // comment" placeholder.
        if (!configFile.Values.TryGetValue(CommentKey, out comment))
            comment = "";

        commentEdit = new EditText(Activity);

        commentEdit.InputType = (InputTypes.ClassText | InputTypes.TextFlagMultiLine);

        ((TextView)commentEdit).Text = comment;

        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

        // Not cancelable, so only Save or Cancel closes the dialog.
        builder.SetTitle("Edit comment").SetCancelable(false).SetView(commentEdit).SetPositiveButton("Save", OnSaveComment).SetNegativeButton("Cancel", delegate { }).Show();
    }

    private void OnSaveComment(object sender, DialogClickEventArgs e)
    {
        // Text is stored as typed, even when empty. An empty comment then shows as "No comment"
        // once LoadItems rebuilds the list.
        configFile.Values[CommentKey] = ((TextView)commentEdit).Text;

        configFile.Save();

        LoadItems();
    }
}
