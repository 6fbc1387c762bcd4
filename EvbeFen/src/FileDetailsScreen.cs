/*
 * Shows the details of one saved performance log. Init loads it from FilePath, and ViewDidLoad
 * then builds a sectioned list of results, comment, properties and file size, or shows an
 * empty-state message if loading failed. Tapping the comment row opens an editor dialog whose
 * confirm button writes the comment back to the file and rebuilds the list. The menu passes the
 * file to the base class's file options, or deletes it after confirmation and leaves the screen.
 * FilePath must be set before Init, since loading and the size row both read it.
 */
using Android.Content;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

class FileDetailsScreen : CloudUploadBase
{
	/// <summary>
	/// Stays null when loading fails; ViewDidLoad and PrepareOptionsMenu test for null to show the
	/// empty state and hide sharing.
	/// </summary>
	PerformanceFile log;

	QuickListAdapter adapter;
	EditText txtComment;
	ListView listView;
	TextView txtEmpty;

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

	[Bind(Resource.Id.item_list)]
	ListView ListView
	{
		get { return listView; }
		set { listView = value; }
	}

	[Bind(Resource.Id.empty_text_view_2)]
	TextView TxtEmpty
	{
		get { return txtEmpty; }
		set { txtEmpty = value; }
	}

	public string FilePath { get; set; }

	public override void Init()
	{
		base.Init();

		try
		{
			log = PerformanceFile.Load(FilePath);
		}
		catch (Exception ex)
		{
			// The error is logged, not rethrown, so the screen still opens and shows the empty
			// message.
			System.Diagnostics.Trace.TraceError(StringTable.GetString(98054) + ex.Message);
		}
	}

	public override void ViewDidLoad()
	{
		base.ViewDidLoad();
		InsetsExtensions.SetInsetsPadding(ListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);

		if (log != null)
		{
			CreateAdapter();
			ListView.ItemClick += ListView_ItemClick;
			txtEmpty.Visibility = ViewStates.Invisible;
			return;
		}

		txtEmpty.Text = StringTable.GetString(98139);
		ListView.Visibility = ViewStates.Invisible;
	}

	public override bool PrepareOptionsMenu(IMenu menu)
	{
		menu.FindItem(Resource.Id.menu_share).SetVisible(log != null);
		return true;
	}

	public override bool OptionsItemSelected(IMenuItem item)
	{
		int id = item.ItemId;

		// Both branches still fall through to the base handler, so its result is what gets
		// returned.
		if (id == Resource.Id.menu_share)
			OnEditLog();
		else
		if (id == Resource.Id.menu_delete)
			OnDelete();

		return base.OptionsItemSelected(item);
	}

	private void CreateAdapter()
	{
		List<QuickListItem> list = new List<QuickListItem>();

		// An empty comment is swapped for placeholder text so the comment row never shows blank.
		string comment = log.Comment != "" ? log.Comment : StringTable.GetString(98145);

		var dict = AccelerationTestRunner.ToNameValues(log.Results);

		list.Add(new QuickListHeader(StringTable.GetString(98187)));

		foreach (string key in dict)
			list.Add(new QuickListNameValue(key, dict[key], null));

		list.Add(new QuickListHeader(StringTable.GetString(98228)));
		// The second argument becomes the row's Tag, which ListView_ItemClick compares with the
		// same string to recognize the comment row.
		list.Add(new QuickListTextLarge(comment, StringTable.GetString(98228)));

		list.Add(new QuickListHeader(StringTable.GetString(98214)));

		foreach (var key in log.Properties)
		{
			// Only properties whose key LogFiles accepts are listed, each value formatted through
			// FormatDate.
			if (LogFiles.IsSupportedVersion(key.Key))
			{
				string value = LogFiles.FormatDate(key.Key, key.Value);
				list.Add(new QuickListNameValue(key.Key, value, null));
			}
		}

		File file = new File(FilePath);

		// The size is read from disk on each rebuild, so after Save it reflects the rewritten
		// file.
		string size = SizeFormatter.Normal((ulong)file.Length());

		list.Add(new QuickListNameValue(StringTable.GetString(98276), size, null));

		var items = new QuickListAdapter(Activity, list.ToArray());

		adapter = items;

		// Replacing the adapter outright is how Save refreshes the list after an edit.
		ListView.Adapter = adapter;
	}

	private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
	{
		var selectedItem = adapter[e.Position];

		if ((string)selectedItem.Tag == StringTable.GetString(98228))
			EditDescription();
	}

	private void OnDelete()
	{
		var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);

		var dlg = builder
			.SetMessage(StringTable.GetString(97595))
			.SetPositiveButton(StringTable.GetString(97571), (sender, e) => { LogFiles.DeleteFile(new ValueEntry(FileKind.Perf, FilePath, false)); NavigationController.PopViewController(true); })
			.SetNegativeButton(StringTable.GetString(97628), (sender, e) => { })
			.Create();

		dlg.Show();
	}

	private void OnEditLog()
	{
		ValueEntry entry = new ValueEntry(FileKind.Perf, FilePath, false);
		ShowFileOptions(entry);
	}

	private void EditDescription()
	{
		string comment = log.Comment;

		var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity);
		// Kept in a field so Save can read the edited text once the positive button fires.
		txtComment = new EditText(Activity);
		txtComment.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
		txtComment.Text = comment;

		builder.SetTitle(StringTable.GetString(97635))
			.SetCancelable(false)
			.SetView(txtComment)
			.SetPositiveButton(StringTable.GetString(97283), (sender, e) => Save())
			.SetNegativeButton(StringTable.GetString(97280), (sender, e) => { })
			.Show();
	}

	private void Save()
	{
		log.Comment = txtComment.Text;
		log.Save(FilePath);
		CreateAdapter();
	}
}
