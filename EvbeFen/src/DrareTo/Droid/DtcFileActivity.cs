/*
 * Displays one saved DTC file. The file path arrives as an intent extra, and the file is loaded as
 * XML and turned into a flat list: a header for each ECU with its code and description rows, then
 * the comment, selected properties and the file size. The outer activity only names the nested
 * presenter type, and DtcScreen does all the work. A null dtcsFile means loading failed, and it
 * controls the empty view, the click handler and menu visibility. Editing the comment saves to the
 * same path and rebuilds the list. Menu actions pass the path on to FlashFile or to deletion.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using System.Linq;
using System.Text;
using EvbeFen.XmlFiles;
using EvbeFen.Android;

namespace DrareTo.Droid
{
    [Activity(Label = "DTCs")]
    class DtcFileActivity : PresenterActivity
    {
        public DtcFileActivity()
        {
        }

        protected override System.Type PresenterType
        {
            get
            {
                return typeof(DtcScreen);
            }
        }

        /// <summary>
        /// The fields keep the loaded file and view references across callbacks. commentEditText is
        /// kept only so the dialog's positive callback can read the text typed into it.
        /// </summary>
        private class DtcScreen : FileSharingHostBase<DtcFileActivity>
        {
            XmlDtcsFile dtcsFile;
            QuickListAdapter adapter;
            EditText commentEditText;
            ListView dtcListView;
            TextView emptyTextView;
            string filePath;
            private ListView DtcListView { get { return dtcListView; } set { dtcListView = value; } }
            private TextView EmptyTextView { get { return emptyTextView; } set { emptyTextView = value; } }
            private string FilePath { get { return filePath; } set { filePath = value; } }


            protected override void OnFirstCreate()
            {
                base.OnFirstCreate();
                // OnFirstCreate is the only place FilePath is set, and OnCreateWithState depends
                // on it already being set when it loads the file.
                FilePath = Activity.Intent.GetStringExtra(ResourceText.GetString(845843));
            }

            protected override void OnCreateWithState(Bundle savedInstanceState)
            {
                base.OnCreateWithState(savedInstanceState);

                (Activity).SetContentView(Resource.Layout.dtcs);
                (Activity).SetActionBar((Activity).FindViewById<global::Android.Widget.Toolbar>(Resource.Id.toolbar));
                DtcListView = (Activity).FindViewById<ListView>(Resource.Id.dtcs_list);
                EmptyTextView = (Activity).FindViewById<TextView>(Resource.Id.empty_list_textview);
                // Any exception from Load is traced and swallowed, so dtcsFile stays null and the
                // screen falls back to its empty-state message instead of crashing.
                try
                {
                    dtcsFile = XmlDtcsFile.Load(FilePath);
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError(ResourceText.GetString(852581) + ex.Message);
                }
                if (dtcsFile != null)
                {
                    PopulateList();
                    // The click handler is attached only when loading succeeded, so OnItemClick
                    // can rely on adapter having been built by PopulateList.
                    DtcListView.ItemClick += OnItemClick;
                    EmptyTextView.Visibility = ViewStates.Invisible;
                }
                else
                {
                    EmptyTextView.Text = ResourceText.GetString(852550);
                    DtcListView.Visibility = ViewStates.Invisible;
                }
            }

            public override bool OnCreateOptionsMenu(IMenu menu)
            {
                Activity.MenuInflater.Inflate(Resource.Menu.sub_menu_dtc_xml, menu);
                return base.OnCreateOptionsMenu(menu);
            }

            public override bool OnPrepareOptionsMenu(IMenu menu)
            {
                // When no file was loaded, the edit_dtc_comment item is hidden, so ProcessFile
                // cannot be started from this menu.
                menu.FindItem(Resource.Id.edit_dtc_comment).SetVisible(dtcsFile!=null);
                return true;
            }


            public override bool OnOptionsItemSelected(IMenuItem item)
            {
                int id = item.ItemId;

                // Both handled ids still fall through to the base call below, and any other id
                // goes straight to it.
                switch (id)
                {
                    case (Resource.Id.edit_dtc_comment):
                        {
                            ProcessFile();
                            break;
                        }
                    case (Resource.Id.delete_dtc_xml_file):
                        {
                            ConfirmDelete();
                            break;
                        }
                }
                return base.OnOptionsItemSelected(item);
            }


            private void PopulateList()
            {
                List<QuickListItem> items = new List<QuickListItem>();

                // An empty comment is swapped for placeholder text on the display only, and the
                // stored Comment is left unchanged.
                string comment = dtcsFile.Comment != "" ? dtcsFile.Comment : ResourceText.GetString(852497);

                XmlEcuDtcs[] ecusDtcs = dtcsFile.EcusDtcs;
                for (int i = 0; i < ecusDtcs.Length; i++)
                {
                    XmlEcuDtcs ecuDtcs = ecusDtcs[i];
                    // Every ECU gets a header even if it has no codes. For example, two ECUs with
                    // 3 and 0 DTCs give a header, 3 rows, then a header. The comment, properties
                    // and size rows always follow.
                    items.Add(new QuickListHeader(ecuDtcs.EcuType.ToUpper()));

                    XmlEcuDtc[] dtcs = ecuDtcs.Dtcs;
                    for (int j = 0; j < dtcs.Length; j++)
                    {
                        XmlEcuDtc dtc = dtcs[j];
                        items.Add(new QuickListNameValue(dtc.Code, dtc.Description));
                    }
                }

                items.Add(new QuickListHeader(ResourceText.GetString(852490)));
                // The same resource string is passed here and compared with an item's Tag in
                // OnItemClick. That match is how a tap on the comment row is recognised, so both
                // must stay in sync.
                items.Add(new QuickListTextLarge(comment, ResourceText.GetString(852490)));
                items.Add(new QuickListHeader(ResourceText.GetString(852482)));

                // Disposing the enumerator by hand in finally mirrors what foreach does. Only keys
                // that pass IsPlaceholderValue are listed, each with its value formatted by
                // FormatDateOrDefault.
                var en = dtcsFile.Properties.GetEnumerator();

                try
                {
                    while (en.MoveNext())
                    {
                        var pair = en.Current;

                        if (TuningFiles.IsPlaceholderValue(pair.Key))
                        {
                            string value = TuningFiles.FormatDateOrDefault(pair.Key, pair.Value);

                            items.Add(new QuickListNameValue(pair.Key, value));
                        }
                    }
                }
                finally
                {
                    en.Dispose();
                }

                // The size is the byte length read from disk on every rebuild, so it reflects the
                // file after a comment save.
                string fileSize = SizeFormatter.FormatSize((ulong)new File(FilePath).Length());
                items.Add(new QuickListNameValue(ResourceText.GetString(852985), fileSize));
                // Each call builds a new adapter, and OnItemClick indexes the newest one by
                // position.
                adapter = new QuickListAdapter(Activity, items.ToArray());
                DtcListView.Adapter = adapter;
            }


            private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
            {
                // Tag is compared with string equality, so header and name/value rows simply fail
                // the test and are ignored.
                if ((string)adapter[e.Position].Tag == ResourceText.GetString(852490))
                {
                    EditComment();
                }
            }


            private void EditComment()
            {
                // The field is pre-filled with the stored comment, not the placeholder text shown
                // in the list.
                commentEditText = new EditText(Activity);
                commentEditText.Text = dtcsFile.Comment;
                commentEditText.InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextFlagMultiLine;
                // Because the dialog is not cancelable, only the two buttons can close it. The
                // negative button's empty delegate closes it without saving.
                new AlertDialog.Builder(Activity)
                  .SetTitle(ResourceText.GetString(852951))
                  .SetCancelable(false)
                  .SetView(commentEditText)
                  .SetPositiveButton(ResourceText.GetString(852930), OnCommentConfirmed)
                  .SetNegativeButton(ResourceText.GetString(852935), delegate { })
                  .Show();
            }
            private void OnCommentConfirmed(object sender, DialogClickEventArgs e)
            {
                // The file is saved before the list is rebuilt, so the rebuilt rows and file size
                // match what is on disk.
                dtcsFile.Comment = ((TextView)commentEditText).Text;
                dtcsFile.Save(FilePath);
                PopulateList();
            }

            private void ProcessFile()
            {
                // ProcessingStep.Step2 and the current path are handed to the base FlashFile.
                var settings = new LoaderSettings(ProcessingStep.Step2, FilePath, false);

                FlashFile(settings);
            }

            private void ConfirmDelete()
            {
                // Deletion is not undoable here, so it waits for explicit confirmation in this
                // dialog. The negative button does nothing.
                AlertDialog.Builder dialog = new AlertDialog.Builder(Activity);
                dialog.SetMessage(ResourceText.GetString(852971));
                dialog.SetPositiveButton(ResourceText.GetString(852953), OnDeleteConfirmed);
                dialog.SetNegativeButton(ResourceText.GetString(852958), delegate { } );
                AlertDialog alert = dialog.Create();
                alert.Show();
            }

            private void OnDeleteConfirmed(object sender, DialogClickEventArgs e)
            {
                // After deletion, Result.FirstUser is set as the result for the activity that
                // started this one, and the screen closes, since its file no longer exists.
                TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step1, FilePath, false));
                Activity.SetResult(Result.FirstUser);
                Activity.Finish();
            }

            public DtcScreen()
            {
            }
        }
    }
}
