/*
 * Lists the files of the kind held in LogType and opens a detail screen for the tapped one,
 * picking the screen from that item's own kind. On first display, text kinds are first
 * synchronised from the account's cloud storage when an access token exists, with progress shown
 * in the status text. In every other case the local files are listed at once. The cancellation
 * field is also the loading flag: taps, the multi-select action mode and the reload on restore are
 * all skipped while it is set. SaveViewState and RestoreViewState carry the visibility of the four
 * bound views and the status text across view recreation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using EvbeFen.Android.Viewtiful;

internal class LogListController : CloudUploadBase {

  private FileKind logType;
  
  private ListView logListView;
  
  private TextView emptyTextView;
  
  private LinearLayout progressLayout;
  
  private TextView statusTextView;
  
  private ParameterDetailAdapter adapter;
  /// <summary>
  /// Non-null only while LoadLogsAsync runs; IsLoading reads it and ViewDidDisappear cancels
  /// through it.
  /// </summary>
  private CancellationTokenSource cancellation;
  /// <summary>
  /// These four fields are written only by SaveViewState and read back by RestoreViewState.
  /// </summary>
  private bool listViewVisible;
  private bool emptyTextVisible;
  private bool progressVisible;
  private string statusText;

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

  public FileKind LogType {
    get {
      return logType;
    }
    set {
      logType = value;
    }
  }

  [Bind(Resource.Id.item_list)]
  private ListView LogListView {
    get {
      return logListView;
    }
    set {
      logListView = value;
    }
  }

  [Bind(Resource.Id.empty_text_view_2)]
  private TextView EmptyTextView {
    get {
      return emptyTextView;
    }
    set {
      emptyTextView = value;
    }
  }

  [Bind(Resource.Id.list_progress_panel)]
  private LinearLayout ProgressLayout {
    get {
      return progressLayout;
    }
    set {
      progressLayout = value;
    }
  }

  [Bind(Resource.Id.list_status_text)]
  private TextView StatusTextView {
    get {
      return statusTextView;
    }
    set {
      statusTextView = value;
    }
  }

  /// <summary>
  /// SupportsMultiSelect and SupportsSharing give the same answer: false for Rom and LogProfile,
  /// true for every other kind.
  /// </summary>
  protected bool SupportsMultiSelect {
    get {
      FileKind kind = LogType;
      return (kind == FileKind.Rom || kind == FileKind.LogProfile) == false;
    }
  }

  protected bool SupportsSharing {
    get {
      FileKind kind = LogType;
      return (kind == FileKind.Rom || kind == FileKind.LogProfile) == false;
    }
  }

  private bool IsLoading {
    get {
      return this.cancellation != null;
    }
  }

  public override void ViewDidLoad()
  {
    base.ViewDidLoad();
    InsetsExtensions.SetInsetsPadding(LogListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
    LogListView.Visibility = ViewStates.Visible;
    EmptyTextView.Visibility = ViewStates.Invisible;
    ProgressLayout.Visibility = ViewStates.Invisible;
    StatusTextView.Text = "";
    SetupMultiSelect();
    LogListView.ItemClick += OnItemClick;
  }

  public override void ViewWillAppear(bool animated)
  {
    base.ViewWillAppear(animated);
    // Runs only when the screen is pushed, not when a pushed detail screen is popped back to it,
    // so returning does not sync or reload again.
    if (this.IsMovingToParentViewController)
    {
      if (LogFiles.IsTextKind(LogType))
      {
        // Without a token, text kinds show an error subtitle and list only what is already on
        // disk.
        if (SettingsManager.Instance.Settings.Account.AccessToken != null)
        {
          // Not awaited; LoadLogsAsync catches its own exceptions and calls Reload when it
          // finishes.
          TaskExtensions.Forget(LoadLogsAsync());
          return;
        }
        SetSubtitle(StringTable.GetString(90503), true);
        Reload();
        return;
      }
      Reload();
    }
  }

  public override void ViewDidDisappear(bool animated)
  {
    // Cancels only when this screen is popped, so pushing a detail screen leaves a running sync
    // alone.
    if (this.IsMovingFromParentViewController) 
    {
      CancellationTokenSource source = cancellation;
      if (source != null)
        source.Cancel();
    }
    base.ViewDidDisappear(animated);
  }

  public override void SaveViewState()
  {
    base.SaveViewState();
    listViewVisible = LogListView.Visibility == ViewStates.Visible;
    emptyTextVisible = EmptyTextView.Visibility == ViewStates.Visible;
    progressVisible = ProgressLayout.Visibility == ViewStates.Visible;
    statusText = StatusTextView.Text;
  }

  public override void RestoreViewState()
  {
    base.RestoreViewState();
    if (listViewVisible) 
      LogListView.Visibility = ViewStates.Visible;
    else 
      LogListView.Visibility = ViewStates.Invisible;
    if (emptyTextVisible) 
      EmptyTextView.Visibility = ViewStates.Visible;
    else 
      EmptyTextView.Visibility = ViewStates.Invisible;
    if (progressVisible) 
      ProgressLayout.Visibility = ViewStates.Visible;
    else 
      ProgressLayout.Visibility = ViewStates.Invisible;
    StatusTextView.Text = statusText;
    // While a sync runs, the reload is left to the end of LoadLogsAsync.
    if (IsLoading == false)
     Reload();
  }

  private void SetSubtitle(string text, bool isError = false)
  {
    // Errors use the theme's warning colour; other text uses the platform attribute given by the
    // number.
    Color color = ThemeResolver.ResolveColor(Theme, isError ? Resource.Attribute.warningTextColor : 16842808);
    SpannableString subtitle = new SpannableString(text);
    // The span covers the whole string; for an empty string it covers zero characters.
    subtitle.SetSpan(new ForegroundColorSpan(color), 0, text.Length, 0);
    SubtitleFormatted = subtitle;
  }

  private void LoadItems()
  {
    // Each call builds a new adapter and replaces the old one, so the action-mode listener reads
    // the current Owner.adapter and never a stale one.
    IEnumerable<ParameterItem> items = LogFiles.ListFiles(LogType).Select(entry => new ParameterItem(entry));
    adapter = new ParameterDetailAdapter(Activity, items);
    LogListView.Adapter = (IListAdapter) adapter;
  }

  private void SetupMultiSelect()
  {
    // For Rom and LogProfile both flags are false, so the list stays single-choice and no action
    // mode is set up.
    if (SupportsMultiSelect == false && SupportsSharing == false)
      return;
    LogListView.ChoiceMode = ChoiceMode.MultipleModal;
    LogListView.SetMultiChoiceModeListener(new MultiChoiceListener(this));
  }

  private void UpdateEmptyState()
  {
    // An empty adapter hides the list and shows the empty text; one or more items do the reverse.
    bool isEmpty = adapter.Count == 0;
    LogListView.Visibility = isEmpty ? ViewStates.Invisible : ViewStates.Visible;
    EmptyTextView.Text = StringTable.GetString(90202);
    EmptyTextView.Visibility = isEmpty ? ViewStates.Visible : ViewStates.Invisible;
  }

  private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
  {
    // Taps are ignored during a sync because Reload at its end replaces the adapter and the tapped
    // position may no longer match.
    if (IsLoading) {
      return;
    }
    // The item's Label is used as the file path. Its Highlighted flag hides the options menu on
    // the Rom and LogProfile pages. Its Source picks the screen, independent of LogType.
    ParameterItem item = this.adapter[e.Position];
    string filePath = item.Info.Label;
    bool hideOptions = item.Info.Highlighted;
    FileKind kind = item.Info.Source;
    ViewController controller;
    switch (kind) {
      case FileKind.Log:
        controller = new FileCommentActivity() { FilePath = filePath };
        break;
      case FileKind.Perf:
        controller = new FileDetailsScreen() { FilePath = filePath };
        break;
      case FileKind.Dtcs:
        controller = new DtcDetailScreen() { FilePath = filePath };
        break;
      case FileKind.Rom:
        controller = new EvbeFenFileDetailsPage() { FilePath = filePath, HideOptionsMenu = hideOptions };
        break;
      case FileKind.RomDump:
        controller = new RomFileInfoPage() { FilePath = filePath };
        break;
      case FileKind.Delete2:
        controller = new FileDetailsController() { FilePath = filePath };
        break;
      case FileKind.LogProfile:
        controller = new LogProfilePage() { LogFilePath = filePath, OptionsMenuHidden = hideOptions };
        break;
      default:
        // A kind not listed above throws instead of pushing a screen.
        throw new Exception(StringTable.GetString(90254));
    }
    this.NavigationController.PushViewController(controller, true);
  }

  private async Task LoadLogsAsync()
  {
    // Set before the first await so IsLoading is already true when this method yields.
    this.cancellation = new CancellationTokenSource();
    LogListView.Visibility = ViewStates.Invisible;
    ProgressLayout.Visibility = ViewStates.Visible;
    try
    {
      string configDirectory = LogFiles.GetConfigDirectory(LogType);
      string directory = LogFiles.GetDirectory(LogType);
      FileSyncer syncer = new FileSyncer(configDirectory, directory, SettingsManager.Instance.Settings.Account.AccessToken) { DateFormat = StringTable.GetString(69353) };
      // Progress<T> captures the synchronisation context at construction, so OnSyncProgress runs
      // on the UI thread and may touch StatusTextView.
      await syncer.SynchronizeAsync(this.cancellation.Token, new Progress<NameIndexPair>(OnSyncProgress));
      // A completed sync clears any earlier error subtitle.
      SetSubtitle("", false);
    }
    catch (OperationCanceledException)
    {
    }
    catch (ApiServerException)
    {
      // A server error shows the error subtitle and asks for a passcode; if that succeeds,
      // OnPasscodeCompleted starts the sync again.
      SetSubtitle(StringTable.GetString(68991), true);
      PasscodeFlow.PushPasscodeScreen(this, new Action<bool>(OnPasscodeCompleted));
    }
    catch (Exception)
    {
      SetSubtitle(StringTable.GetString(68991), true);
    }
    // Reached after success, cancellation or failure alike: hide progress, show and rebuild the
    // list, then clear the loading flag last.
    ProgressLayout.Visibility = ViewStates.Invisible;
    LogListView.Visibility = ViewStates.Visible;
    Reload();
    this.cancellation = null;
  }

  private void OnSyncProgress(NameIndexPair progress)
  {
    StatusTextView.Text = progress.Name;
  }

  private void Reload()
  {
    LoadItems();
    UpdateEmptyState();
  }

  public LogListController()
  {
  }

  private void OnPasscodeCompleted(bool success)
  {
    if (success) 
      TaskExtensions.Forget(LoadLogsAsync());
  }

  private class MultiChoiceListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener {

    private readonly LogListController owner;
    
    private LogListController Owner {
      get {
        return owner;
      }
    }

    public MultiChoiceListener(LogListController owner)
    {
      this.owner = owner;
    }

    /// <summary>
    /// Both known menu items and any other id end the action mode.
    /// </summary>
    public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
    {
      int itemId = item.ItemId;

      switch (itemId)
      {
        case Resource.Id.menu_share:
          ShareSelected();
          break;
        case Resource.Id.menu_delete:
          DeleteSelected();
          break;
      }
      mode.Finish();
      return true;
    }

    public bool OnCreateActionMode(ActionMode mode, IMenu menu)
    {
      // Returning false refuses to start multi-select while a sync is running.
      if (Owner.IsLoading)
        return false;
      switch (Owner.LogType)
      {
        case FileKind.Rom:
        case FileKind.LogProfile:
          mode.MenuInflater.Inflate(Resource.Menu.delete_action, menu);
          break;
        case FileKind.Log:
        case FileKind.Perf:
        case FileKind.Dtcs:
        case FileKind.RomDump:
        case FileKind.Delete2:
          mode.MenuInflater.Inflate(Resource.Menu.file_actions, menu);
          break;
      }
      UpdateTitle(mode);
      return true;
    }

    public void OnDestroyActionMode(ActionMode mode)
    {
    }

    public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool isChecked)
    {
      UpdateTitle(mode);
    }

    public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
    {
      return true;
    }

    private void UpdateTitle(ActionMode mode)
    {
      // The format string receives the checked count, so with three rows checked the placeholder
      // becomes 3.
      mode.Title = string.Format(StringTable.GetString(69369), Owner.LogListView.CheckedItemCount);
    }

    private IEnumerable<ParameterItem> GetCheckedItems()
    {
      ParameterDetailAdapter adapter = Owner.adapter;
      AbsListView listView = Owner.LogListView;
      // ToArray takes the checked items before DeleteSelected removes anything, since later
      // removals shift positions and a lazy query would read the wrong rows.
      return Enumerable.Range(0, adapter.Count).Where(index => listView.IsItemChecked(index)).Select(index => adapter[index]).ToArray();
    }

    private void DeleteSelected()
    {
      ParameterDetailAdapter adapter = Owner.adapter;
      IEnumerable<ParameterItem> checkedItems = GetCheckedItems();
      foreach (ParameterItem item in checkedItems)
      {
        // The file is deleted before the row is removed, and the empty state is refreshed once
        // after the loop.
        LogFiles.DeleteFile(item.Info);
        adapter.Remove(item);
      }
      Owner.UpdateEmptyState();
    }

    private void ShareSelected()
    {
      IEnumerable<ParameterItem> checkedItems = GetCheckedItems();
      // Items with UsedFallbackUnit set are left out; if none remain, no dialog opens.
      ValueEntry[] entries = checkedItems.Where(item => item.UsedFallbackUnit == false).Select(item => item.Info).ToArray();
      if (entries.Length == 0) 
        return;
      Owner.ShowOptionsDialog(entries);
    }

  }

}
