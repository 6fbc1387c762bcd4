/*
 * Shows one saved DTC file as a list: a header per ECU with its code and description rows, then an
 * editable comment, any supported properties and the file size. FilePath must be set before Init,
 * which loads the file. A load failure leaves dtcsFile null, and ViewDidLoad and
 * PrepareOptionsMenu then show an empty message and hide sharing. Tapping the comment row opens a
 * dialog whose confirm button saves the comment back to FilePath and rebuilds the list. Share and
 * delete both act on an entry built from FilePath.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using EvbeFen.Android;

class DtcDetailScreen : CloudUploadBase
{
	private DtcsFile dtcsFile;
	private QuickListAdapter qlAdapter;
	private EditText comment;
	
	public string FilePath { get; set; }

	protected override int LayoutId
	{
		get { return Resource.Layout.list_screen; }
	}

	protected override int ToolbarId
	{
		get { return Resource.Id.screen_toolbar; }
	}

	protected override int OptionsMenuId
	{
		get { return Resource.Menu.file_actions; }
	}

	[EvbeFen.Android.Viewtiful.Bind(Resource.Id.item_list)] ListView mListView { get; set; }
	[EvbeFen.Android.Viewtiful.Bind(Resource.Id.empty_text_view_2)] TextView mEmptyView { get; set; }
	
	public override void Init()
	{
		base.Init();
		
		Title = StringTable.GetString(95852);
		
		try
		{
			// If loading throws, the error is only logged and dtcsFile stays null, which the later
			// view setup checks.
			this.dtcsFile = DtcsFile.Load(FilePath);
		}
		catch (Exception ex)
		{
			System.Diagnostics.Trace.TraceError(StringTable.GetString(95923) + ex.Message);
		}
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(mListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
		
		if (this.dtcsFile != null)
		{
			PopulateList();
			mEmptyView.Visibility = ViewStates.Invisible;
			// The click handler is attached only when the file loaded, because OnItemClick reads
			// qlAdapter, which only PopulateList creates.
			mListView.ItemClick += OnItemClick;
		}
		else
		{
			mEmptyView.Text = StringTable.GetString(95575);
			mListView.Visibility = ViewStates.Invisible;
		}
	}

	public override bool PrepareOptionsMenu(IMenu menu)
	{
		menu.FindItem(Resource.Id.menu_share).SetVisible(this.dtcsFile != null);
		return true;
	}

	public override bool OptionsItemSelected(IMenuItem item)
	{
		int itemId = item.ItemId;
		
		if (itemId == Resource.Id.menu_share)
		{
			ShowFileMenu();
		}
		else if (itemId == Resource.Id.menu_delete)
		{
			ConfirmDelete();
		}

		// The base handler is still called after share or delete has been handled here.
		return base.OptionsItemSelected(item);
	}

	void PopulateList()
	{
		var items = new List<QuickListItem>();
		// An empty comment is shown as placeholder text, but EditComment starts from the stored
		// comment, so the placeholder is never saved.
		var commentText = this.dtcsFile.Comment != "" ? this.dtcsFile.Comment : StringTable.GetString(95668);

		foreach (var group in this.dtcsFile.EcusDtcs)
		{
			items.Add(new QuickListHeader(group.EcuType.ToUpper()));

			foreach (var dtc in group.Dtcs)
			{
				items.Add(new QuickListNameValue(dtc.Code, dtc.Description));
			}
		}

		items.Add(new QuickListHeader(StringTable.GetString(95694)));
		// OnItemClick finds this row by comparing an item's Tag with this same string, so the two
		// must stay in step.
		items.Add(new QuickListTextLarge(commentText, StringTable.GetString(95694)));
		items.Add(new QuickListHeader(StringTable.GetString(97029)));

		foreach (var kvp in this.dtcsFile.PropertyMap)
		{
			// Property keys that LogFiles does not accept are skipped, not shown raw.
			if (LogFiles.IsSupportedVersion(kvp.Key))
			{
				var value = LogFiles.FormatDate(kvp.Key, kvp.Value);
				items.Add(new QuickListNameValue(kvp.Key, value));
			}
		}

		var file = new Java.IO.File(FilePath);
		// The size is read from disk on each rebuild, so after a comment is saved it matches the
		// rewritten file.
		var length = SizeFormatter.Format((ulong)file.Length());
		items.Add(new QuickListNameValue(StringTable.GetString(97083), length));
		
		// Each call builds a fresh adapter that replaces the old one, so a repeated PopulateList
		// rebuilds the whole list without duplicating rows.
		this.qlAdapter = new QuickListAdapter(Activity, items.ToArray());
		this.mListView.Adapter = this.qlAdapter;
	}

	void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		var item = this.qlAdapter[e.Position];

		if ((string)item.Tag == StringTable.GetString(95694))
		{
			EditComment();
		}
	}

	void ConfirmDelete()
	{
		var adb = new AlertDialog.Builder(Activity);

		adb.SetMessage(StringTable.GetString(96819))
			.SetPositiveButton(StringTable.GetString(96922), OnDeleteConfirmed)
			.SetNegativeButton(StringTable.GetString(96915), delegate { }).Create().Show();
	}

	void OnDeleteConfirmed(object sender, DialogClickEventArgs e)
	{
		LogFiles.DeleteFile(new ValueEntry(FileKind.Dtcs, FilePath, false));
		// The screen is popped so it never goes on showing a deleted file.
		NavigationController.PopViewController(true);
	}

	void ShowFileMenu()
	{
		var entry = new ValueEntry(FileKind.Dtcs, FilePath, false);
		
		ShowFileOptions(entry);
	}

	void EditComment()
	{
		var existing = this.dtcsFile.Comment;
		
		var adb = new AlertDialog.Builder(Activity);
		// The text box is kept in a field so OnCommentConfirmed can read its text after the dialog
		// closes.
		this.comment = new EditText(Activity);
		this.comment.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
		this.comment.Text = existing;

		adb.SetTitle(StringTable.GetString(96908))
			.SetCancelable(false)
			.SetView(this.comment)
			.SetPositiveButton(StringTable.GetString(96552), OnCommentConfirmed)
			.SetNegativeButton(StringTable.GetString(96712), delegate { }).Show();
	}

	void OnCommentConfirmed(object sender, DialogClickEventArgs e)
	{
		// Cancel does nothing, so the file on disk changes only through this confirm path.
		this.dtcsFile.Comment = this.comment.Text;
		this.dtcsFile.Save(FilePath);
		PopulateList();
	}
}
