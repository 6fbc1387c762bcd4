/*
 * Shows details of the ROM dump file at FilePath. The details are a header, two values read from
 * the file opened as a verified package archive, and the file size. If building the list throws,
 * the error is traced and a message is shown in place of the list. Delete asks for confirmation,
 * then removes the file and pops the page. Share passes the file, tagged as a ROM dump, to the
 * inherited ShowFileOptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;

class RomFileInfoPage : CloudUploadBase
{
    private QuickListAdapter _viewModel;

    protected override int LayoutId => Resource.Layout.list_screen;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    protected override int OptionsMenuId => Resource.Menu.file_actions;

    [Bind(Resource.Id.item_list)]
    private ListView ListView { get; set; }

    [Bind(Resource.Id.empty_text_view_2)]
    private TextView Message { get; set; }

    public string FilePath { get; set; }

    public override void Init()
    {
        base.Init();

        Title = StringTable.GetString(91373);
    }
    
    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Top | ViewFlags.Bottom | ViewFlags.Selectable);

        // The try covers opening the archive, reading its entries and reading the file length, so
        // a failure in any of them ends in the same fallback message.
        try
        {
            RefreshList();

            Message.Visibility = ViewStates.Invisible;
        }
        catch (Exception ex)
        {
            Trace.TraceError(StringTable.GetString(93047) + ex.Message);
            
            Message.Text = StringTable.GetString(93161);
            ListView.Visibility = ViewStates.Invisible;
        }
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            case Resource.Id.menu_delete:
                Delete();
                return true;

            case Resource.Id.menu_share:
                ShowOptions();
                return true;

            default:
                return base.OptionsItemSelected(item);
        }
    }

    private void RefreshList()
    {
        var data = new List<QuickListItem>();

        data.Add(new QuickListHeader(StringTable.GetString(92672)));

        // The using block disposes the archive right after the two reads. Each row uses the same
        // string both as its label and as the key passed to GetText.
        using (var archive = PackageArchive.OpenFileVerified(FilePath, StringTable.GetString(92719), 0, true))
        {
            data.Add(new QuickListNameValue(StringTable.GetString(92711), archive.GetText(StringTable.GetString(92711)), null));
            data.Add(new QuickListNameValue(StringTable.GetString(92773), archive.GetText(StringTable.GetString(92773)), null));
        }

        var file = new Java.IO.File(FilePath);

        // Java's File.Length() returns a long, which is cast to ulong for SizeFormatter.
        var fileSize = SizeFormatter.FormatSize((ulong)file.Length());

        data.Add(new QuickListNameValue(StringTable.GetString(92854), fileSize, null));

        _viewModel = new QuickListAdapter(Activity, data.ToArray());
        ListView.Adapter = _viewModel;
    }

    private void Delete()
    {
        var builder = new AlertDialog.Builder(Activity);
        builder.SetMessage(StringTable.GetString(92905))
            .SetPositiveButton(StringTable.GetString(92426), HandleDelete)
            .SetNegativeButton(StringTable.GetString(92472), delegate { })
            .Create()
            .Show();
    }
    
    private void HandleDelete(object sender, DialogClickEventArgs e)
    {
        // Builds the entry the same way ShowOptions does, so delete and share both treat the file
        // as a ROM dump.
        LogFiles.DeleteFile(new ValueEntry(FileKind.RomDump, FilePath, false));

        // Pops the page after deleting, so this page is not left showing a file that is gone.
        NavigationController.PopViewController(true);
    }

    private void ShowOptions()
    {
        var entry = new ValueEntry(FileKind.RomDump, FilePath, false);
        ShowFileOptions(entry);
    }
}
