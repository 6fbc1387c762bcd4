/*
 * Shows a saved performance XML file as a sectioned list (results, comment, data properties and
 * file size) and lets the user edit its comment, delete the file or pass it on for upload. The
 * activity only names its presenter type; the nested presenter does the work. The file path comes
 * from the launching intent and is used for loading, saving, sizing, deleting and uploading. If
 * loading fails, the screen shows an error, leaves the list uninitialised and hides the upload
 * action.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using EvbeFen.XmlFiles;
using DrareTo.Droid;
using Java.IO;


[Activity(Label = "Performance results")]
internal class PerformanceResultsActivity : PresenterActivity
{
    protected override Type PresenterType
    {
        get { return typeof(PerformanceResultsView); }
    }

    /// <summary>
    /// Presenter holding the loaded file in _xml; every list, menu and dialog action reads or
    /// writes that shared field.
    /// </summary>
    private class PerformanceResultsView : FileSharingHostBase<PerformanceResultsActivity>
    {
        XmlPerfFile _xml;

        QuickListAdapter _adapter;
        
        EditText _dialogText;
        
        string fileName;

        ListView Lst;
        TextView lblEmpty;

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();
            
            // The path comes from an intent extra whose key is a resource string; a missing extra
            // leaves fileName null.
            fileName = Activity.Intent.GetStringExtra(ResourceText.GetString(845843));
        }
        
        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.result_detail);

            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.my_awesome_toolbar));
            
            Lst = Activity.FindViewById<ListView>(Resource.Id.mylist);

            lblEmpty = Activity.FindViewById<TextView>(Resource.Id.lblEmpty);
            
            // Parse failures are only logged, so _xml stays null and the check below handles it.
            try
            {
                _xml = XmlPerfFile.Load(fileName);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Parse error: "+ex.Message);
            }

            // On failure the method returns before the list is built and before the click handler
            // is attached, so later handlers never see a null _xml.
            if (_xml == null)
            {
                lblEmpty.Text = "Error loading performance data :(";
                Lst.Visibility = ViewStates.Invisible;

                return;
            }

            SetupList();
            
            Lst.ItemClick += Lst_ItemClick;

            lblEmpty.Visibility = ViewStates.Invisible;
        }
        
        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            Activity.MenuInflater.Inflate(Resource.Menu.perf_results_detail, menu);
            return base.OnCreateOptionsMenu(menu);
        }
        
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Upload needs loaded data, so it is hidden when loading failed.
            menu.FindItem(Resource.Id.menuUpload).SetVisible(_xml != null);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuDelete:
                    DeleteThisFile();
                    break;
                case Resource.Id.menuUpload:
                    UploadThisFile();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        void SetupList()
        {
            // Results are flattened into name/value pairs so each can be shown as its own row.
            NameValueCollection xmlFields = PerfRunner.ToNameValues(_xml.Results);
            
            List<QuickListItem> items = new List<QuickListItem>();

            // An empty comment shows a placeholder, but a null comment passes through unchanged.
            string commentText = _xml.Comment == "" ? Constants.NO_COMMENT : _xml.Comment;
            
            items.Add(new QuickListHeader("Results"));
            
            foreach (string xmlName in xmlFields)
            {
                items.Add(new QuickListNameValue(xmlName, xmlFields[xmlName]));
            }
            
            items.Add(new QuickListHeader("Info"));

            items.Add(new QuickListTextLarge(commentText, "Info"));
            
            items.Add(new QuickListHeader("Data"));
            
            // Only properties for which IsPlaceholderValue returns true are listed; all others are
            // skipped.
            foreach (var propertyNameValue in _xml.Properties)
            {
                if (!TuningFiles.IsPlaceholderValue(propertyNameValue.Key))
                    continue;

                string value = TuningFiles.FormatDateOrDefault(propertyNameValue.Key, propertyNameValue.Value);

                items.Add(new QuickListNameValue(propertyNameValue.Key, value));
            }
            
            // The size is read from the file on disk, so after SaveComment it reflects the
            // rewritten file.
            string size = SizeFormatter.FormatBytes((ulong)new File(fileName).Length());
            
            items.Add(new QuickListNameValue("File Size", size));
            
            // A new adapter is built on every call, which is how SaveComment refreshes the screen.
            _adapter = new QuickListAdapter(Activity, items.ToArray());
            Lst.Adapter = _adapter;
        }

        void Lst_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only the large-text row (the comment) opens the editor; header and name/value rows
            // are ignored.
            if ((string)_adapter[e.Position].Tag != Constants.CELL_TEXT_LARGE)
                return;
            
            EditCurrentComment();
        }

        void DeleteThisFile()
        {
            AlertDialog.Builder alert = new AlertDialog.Builder(Activity);

            alert.SetMessage(ResourceText.GetString(847745));
            alert.SetPositiveButton("Yes", DeleteConfirmed);

            alert.SetNegativeButton("No", delegate { });

            Dialog dialog = alert.Create();
            dialog.Show();
        }

        void DeleteConfirmed(object sender, DialogClickEventArgs e)
        {
            TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step1, fileName, false));

            // Result.FirstUser is a custom code distinct from Ok and Canceled, so the launching
            // activity can tell that the file was deleted.
            Activity.SetResult(Result.FirstUser);
            Activity.Finish();
        }

        void UploadThisFile()
        {
            LoaderSettings settings = new LoaderSettings(ProcessingStep.Step1, fileName, false);
            // FlashFile comes from FileSharingHostBase and receives the same settings shape that
            // is used for deletion.
            FlashFile(settings);
        }
        
        void EditCurrentComment()
        {
            // The editor is kept in a field because SaveComment runs later as a callback and must
            // read its text.
            _dialogText = new EditText(Activity);

            string comment = _xml.Comment;

            _dialogText.InputType = InputTypes.ClassText | InputTypes.TextFlagMultiLine;

            _dialogText.Text = comment;

            var txtDialog = new AlertDialog.Builder(Activity);
            
            txtDialog.SetTitle("Edit comment");
            // The dialog cannot be dismissed by back or an outside tap, so it ends only through
            // Save or Cancel.
            txtDialog.SetCancelable(false);
            txtDialog.SetView(_dialogText);
            
            txtDialog.SetPositiveButton("Save", SaveComment);
            
            txtDialog.SetNegativeButton("Cancel", delegate { });

            txtDialog.Show();
        }
        
        void SaveComment(object sender, DialogClickEventArgs e)
        {
            // The comment is updated in memory first so that Save writes it and SetupList then
            // shows it.
            _xml.Comment = _dialogText.Text;
            
            // This will save the file to the file system with the new comment.
            _xml.Save(fileName);

            SetupList();
        }
    }
}
