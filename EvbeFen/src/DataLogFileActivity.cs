using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using EvbeFen.Android;

[Activity(Label = "Data Log")]
class DataLogFileActivity : PresenterActivity
{
    // Required override to implement.
    override protected Type PresenterType { get { return typeof(DataLogFragment); } }

    private class DataLogFragment : FileSharingHostBase<DataLogFileActivity>
    {
        private const string CommentKey = "Comment";

        private IniFile _logFile;
        private QuickListAdapter _quickListAdapter;
        private EditText _commentEditText;
        private ListView _listViewControl;
        private TextView _textViewControl;
        private string _filePath;

        // Commonly used properties.
        private ListView LogListView { get { return _listViewControl; } set { _listViewControl = value; } }
        private TextView MessageTextView { get { return _textViewControl; } set { _textViewControl = value; } }

        // Additional properties.
        private string LogFilePath { get { return _filePath; } set { _filePath = value; } }

        override protected void OnFirstCreate()
        {
            base.OnFirstCreate();

            // Extract the log file path from the Intent.
            LogFilePath = Activity.Intent.GetStringExtra(ResourceText.GetString(845843));
        }

        override protected void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            // Initialise the UI.
            Activity.SetContentView(Resource.Layout.DataLog);
            LogListView = Activity.FindViewById<ListView>(Resource.Id.listViewLogDetails);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));
            MessageTextView = Activity.FindViewById<TextView>(Resource.Id.textViewMessage);

            // Read and parse the file.
            try
            {
                // Any exception leaves _logFile null, which the screen and menu then use as the
                // failure signal.
                _logFile = new IniFile(LogFilePath);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(ResourceText.GetString(846247) + e.Message);
            }

            // Did we succeed?
            if (_logFile == null)
            {
                // Let user know in main window.
                MessageTextView.Text = ResourceText.GetString(846201);
                // Invisible rather than gone, so the list keeps its place in the layout under the
                // message.
                LogListView.Visibility = ViewStates.Invisible;
            }
            else
            {
                // We succeeded.  Hide the message overlay and populate the list view.
                MessageTextView.Visibility = ViewStates.Invisible;

                // Populate the list view.
                PopulateDataLogList();

                // Listen for the list being clicked.
                LogListView.ItemClick += userSelectedComment;
            }
        }

        override public bool OnCreateOptionsMenu(IMenu menuLayout)
        {
            // Inflate and load menu.
            Activity.MenuInflater.Inflate(Resource.Menu.DataLog, menuLayout);
            return base.OnCreateOptionsMenu(menuLayout);
        }

        override public bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Tweak menu items.
            menu.FindItem(Resource.Id.itemShare).SetVisible(_logFile != null);

            // Done.
            return true;
        }

        override public bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.itemDelete:
                    ConfirmDelete();
                    break;
                case Resource.Id.itemShare:
                    ShareLogFile();
                    break;
            }

            // The base handler is still called after our own action, so it also sees delete and
            // share.
            return base.OnOptionsItemSelected(item);
        }

        private void PopulateDataLogList()
        {
            // Create a new list.
            List<QuickListItem> quickList = new List<QuickListItem>();

            // Construct a textual version of the file size.
            string fileSizeString = SizeFormatter.FormatSize((ulong)new Java.IO.File(LogFilePath).Length());

            // Any comment?
            string comment;
            // Missing and empty comments both fall through to the placeholder text below.
            if (!_logFile.Values.TryGetValue(ResourceText.GetString(847607), out comment))
                comment = String.Empty;
            if (comment == String.Empty)
                comment = ResourceText.GetString(846152);

            // Add comment to the list.
            quickList.Add(new QuickListHeader(ResourceText.GetString(846160)));
            // The second argument becomes the item's Tag, which the click handler compares to pick
            // out the comment row.
            quickList.Add(new QuickListTextLarge(comment, ResourceText.GetString(846160)));

            // Add header.
            quickList.Add(new QuickListHeader(ResourceText.GetString(846149)));

            // Populate list.
            foreach (KeyValuePair<string, string> keyValuePair in _logFile.Values)
            {
                // Skip the comment.
                if (!TuningFiles.IsPlaceholderValue(keyValuePair.Key) &&
                     keyValuePair.Key != ResourceText.GetString(847607))
                {
                    // The key is passed so the formatter can decide per key whether to render the
                    // value as a date.
                    string valueString = TuningFiles.FormatDateOrDefault(keyValuePair.Key, keyValuePair.Value);
                    quickList.Add(new QuickListNameValue(keyValuePair.Key, valueString));
                }
            }

            // Add footer.
            quickList.Add(new QuickListNameValue(ResourceText.GetString(846136), fileSizeString));

            // Set up the adapter.
            _quickListAdapter = new QuickListAdapter(this.Activity, quickList.ToArray());
            // A new adapter replaces the old one on every rebuild, which the click handler then
            // indexes by position.
            LogListView.Adapter = _quickListAdapter;
        }

        // When the comment item is tapped, open the comment editor.
        private void userSelectedComment(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only action this for the comment item.
            if ((string)_quickListAdapter[e.Position].Tag == ResourceText.GetString(846160))
            {
                // We have selected the comment.  Let's edit it.
                createCommentDialogue();
            }
        }

        //
        // Helper functions.
        //

        //
        // Ask for confirmation before deleting the log file.
        //
        private void ConfirmDelete()
        {
            // Nothing is deleted unless the positive button is pressed; the negative handler does
            // nothing.
            new AlertDialog.Builder(Activity).SetMessage(ResourceText.GetString(846122))
                .SetPositiveButton(ResourceText.GetString(846104), DeleteLogFile)
                .SetNegativeButton(ResourceText.GetString(846097), (see, args) => { }).Create().Show();
        }

        //
        // Delete log file.
        //
        private void DeleteLogFile(object sender, DialogClickEventArgs e)
        {
            // Delete file.
            TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step0, LogFilePath, false));

            // Signal deletion to parent activity and terminate.
            Activity.SetResult(Result.FirstUser);
            // The result is set before finishing so the calling activity learns the file is gone
            // and can refresh.
            Activity.Finish();
        }

        //
        // Launch share dialogue.
        //
        private void ShareLogFile()
        {
            // Invoke share dialogue.
            LoaderSettings entry = new LoaderSettings(ProcessingStep.Step0, LogFilePath, false);
            // The share path uses the same settings shape as deletion, built from the path passed
            // in the Intent.
            FlashFile(entry);
        }

        //
        // Launch edit dialog and populate comment.  OK enters into comment and cancel leaves it unchanged.
        //
        private void createCommentDialogue()
        {
            // Check if comment already exists.
            string comment;
            // An absent comment opens the editor empty rather than with the placeholder shown in
            // the list.
            if (!_logFile.Values.TryGetValue(ResourceText.GetString(847607), out comment))
                comment = String.Empty;

            // Construct a comment text box.
            _commentEditText = new EditText(Activity) { InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine };
            // The box is kept in a field because SaveComment reads it after the dialog closes; it
            // is recreated on each open.
            _commentEditText.Text = comment;

            // Construct dialog to obtain the comment.
            new Android.App.AlertDialog.Builder(Activity).SetTitle(ResourceText.GetString(846094)).SetCancelable(false).SetView(_commentEditText)
                .SetPositiveButton(ResourceText.GetString(847613), SaveComment)
                .SetNegativeButton(ResourceText.GetString(847614), (dox, args) => { }).Show();
        }

        //
        // Add/replace comment metadata.
        //
        private void SaveComment(object sender, DialogClickEventArgs e)
        {
            // Update comment.
            _logFile.Values[ResourceText.GetString(847607)] = _commentEditText.Text;

            // Save the log file and refresh the list.
            _logFile.PurgeMatchingLines();
            // The list is rebuilt after saving so the new comment and file size show at once.
            PopulateDataLogList();
        }
    }
}
