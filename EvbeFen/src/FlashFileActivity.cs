/*
 * Shows the details of one packed archive file, whose path comes from the launching intent, and
 * lets the user delete that file. The nested screen reads the path and a hide-menu flag in
 * OnFirstCreate, then in OnCreateWithState inflates the layout and fills the list from the
 * archive's entries and the file's size. If loading throws, the list is hidden and an error
 * message is shown instead. Unless the menu is hidden, a delete item opens a confirmation dialog;
 * confirming deletes the file, sets the result to Result.FirstUser and finishes the activity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;
using Toolbar = Android.Widget.Toolbar;

[Activity(Label = "Flash file")]
class FlashFileActivity : PresenterActivity
{
    /// <summary>
    /// Names the nested FlashFileScreen class as this activity's presenter type.
    /// </summary>
    protected override Type PresenterType => typeof(FlashFileScreen);

    private class FlashFileScreen : FileSharingHostBase<FlashFileActivity>
    {
        private QuickListAdapter adapter;

        private ListView detailsList;

        private TextView messageView;

        private string filePath;

        private bool hideMenu;

        private ListView DetailsList
        {
            get
            {
                return detailsList;
            }
            set
            {
                detailsList = value;
            }
        }

        private TextView MessageView
        {
            get
            {
                return messageView;
            }
            set
            {
                messageView = value;
            }
        }

        private string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        private bool HideMenu
        {
            get
            {
                return hideMenu;
            }
            set
            {
                hideMenu = value;
            }
        }

        /// <summary>
        /// Both intent extras are kept in fields; the hide-menu flag defaults to false, so the menu
        /// is shown when that extra is absent.
        /// </summary>
        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();
            FilePath = ((Android.App.Activity)Activity).Intent.GetStringExtra(ResourceText.GetString(845843));
            HideMenu = ((Android.App.Activity)Activity).Intent.GetBooleanExtra(ResourceText.GetString(845834), false);
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);
            ((Android.App.Activity)Activity).SetContentView(Resource.Layout.flash_file_list);
            ((Android.App.Activity)Activity).SetActionBar(((Android.App.Activity)Activity).FindViewById<Toolbar>(Resource.Id.ActionBarToolbar));
            DetailsList = ((Android.App.Activity)Activity).FindViewById<ListView>(Resource.Id.ListItems);
            MessageView = ((Android.App.Activity)Activity).FindViewById<TextView>(Resource.Id.ContentMessage);
            // Any exception from opening the archive, reading its entries, parsing the date or
            // reading the file size lands in the catch. That branch hides the list and shows an
            // error text in the message view, which is otherwise made invisible.
            try
            {
                LoadDetails();
                MessageView.Visibility = ViewStates.Invisible;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ResourceText.GetString(862043) + ex.Message);
                DetailsList.Visibility = ViewStates.Invisible;
                MessageView.Text = ResourceText.GetString(862023);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // When HideMenu is true nothing is inflated, so the delete item can never be selected.
            if (!HideMenu)
            {
                ((Android.App.Activity)Activity).MenuInflater.Inflate(Resource.Menu.flash_files, menu);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.MenuDeleteFiles:
                    ConfirmDelete();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        private void LoadDetails()
        {
            string value = null;
            List<QuickListItem> list = new List<QuickListItem>();
            list.Add(new QuickListHeader(ResourceText.GetString(861982)));
            // The archive is disposed at the end of this block, before the file size is read
            // through a separate Java file object.
            using (PackedArchive archive = PackedArchive.OpenFile(FilePath, true))
            {
                string text = archive.GetString(ResourceText.GetString(861973));
                // This optional entry is listed only when its value is not an empty string, while
                // the entry read on the next line is always listed and uses its own key text as
                // the label.
                if (text != "")
                {
                    list.Add(new QuickListNameValue(ResourceText.GetString(861962), text));
                }
                list.Add(new QuickListNameValue(ResourceText.GetString(861953), archive.GetString(ResourceText.GetString(861953))));
                // The parsed date is shown with DateTime.ToString(), which formats it in the
                // current culture.
                DateTime dateTime = ParseDate(archive.GetString(ResourceText.GetString(861420)));
                list.Add(new QuickListNameValue(ResourceText.GetString(861438), dateTime.ToString()));
                value = archive.GetString(ResourceText.GetString(861959));
                if (value != "")
                {
                    list.Add(new QuickListNameValue(ResourceText.GetString(861412), value));
                }
                // When this entry exists, its first four bytes are read as a little-endian
                // unsigned integer and shown in decimal; for example, bytes 01 00 00 00 give 1.
                if (archive.TryGetBytes(ResourceText.GetString(861392), out var bytes))
                {
                    uint checksum = EndianConverter.ReadUInt32Alt(bytes, Endian.Little, 0);
                    list.Add(new QuickListNameValue(ResourceText.GetString(861398), checksum.ToString()));
                }
            }
            // The size is the file's length on disk in bytes, passed to SizeFormatter for display.
            string text2 = SizeFormatter.FormatSize((ulong)new Java.IO.File(FilePath).Length());
            list.Add(new QuickListNameValue(ResourceText.GetString(861382), text2));
            adapter = new QuickListAdapter(Activity, list.ToArray());
            DetailsList.Adapter = adapter;
        }

        private void ConfirmDelete()
        {
            // The negative button's handler is empty, so that button only closes the dialog and
            // leaves the file in place.
            new AlertDialog.Builder(Activity).SetMessage(ResourceText.GetString(861360)).SetPositiveButton(ResourceText.GetString(861358), OnDeleteConfirmed).SetNegativeButton(ResourceText.GetString(861351), delegate
            {
            }).Create()
                .Show();
        }

        private void OnDeleteConfirmed(object sender, DialogClickEventArgs e)
        {
            // Deletes the file, then returns Result.FirstUser to the calling activity and closes
            // this one.
            TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step3, FilePath, false));
            ((Android.App.Activity)Activity).SetResult(Result.FirstUser);
            ((Android.App.Activity)Activity).Finish();
        }

        /// <summary>
        /// The null provider means the current culture is used. RoundtripKind keeps the kind the
        /// string states: a trailing "Z" gives a UTC value, an offset gives a local time, and no
        /// zone gives Unspecified.
        /// </summary>
        private static DateTime ParseDate(string text)
        {
            return DateTime.Parse(text, null, DateTimeStyles.RoundtripKind);
        }
    }
}
