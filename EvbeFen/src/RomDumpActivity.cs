/*
 * Shows a summary of a ROM dump file whose path comes from the launching Intent, and lets the user
 * flash or delete that file. The nested DumpScreen presenter reads the path on first creation.
 * When the view is built, it fills a list with the device type and interface version read from the
 * archive, plus the file's size. If loading throws, the list is hidden and a warning is shown
 * instead. Flashing and deleting both wrap the same path in Step4 loader settings, and deleting
 * asks for confirmation first.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using static EvbeFen.Android.QuickListAdapter;
using EvbeFen.Android;
using DrareTo.Droid;
using System.Collections.Generic;
using System.Diagnostics;
using Java.IO;

[Activity(Label = "ROM dump")]
class RomDumpActivity : PresenterActivity
{
    protected override Type PresenterType
    {
        get { return typeof(DumpScreen); }
    }

    class DumpScreen : FileSharingHostBase<RomDumpActivity>
    {
        QuickListAdapter _listAdapter;
        ListView _logView;
        TextView _warningText;
        string _path;

        protected override void OnFirstCreate()
        {
            base.OnFirstCreate();

            // The path is set only here, so Load, FlashRom and DeleteRomClicked rely on this
            // having run before them.
            _path = Activity.Intent.GetStringExtra(ResourceText.GetString(845843));
        }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Resource.Layout.LogView);
            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Resource.Id.toolbar));
            _logView = Activity.FindViewById<ListView>(Resource.Id.logView);
            _warningText = Activity.FindViewById<TextView>(Resource.Id.warningText);

            // Load must run after the views are found because it assigns the adapter to _logView;
            // on any exception the list is hidden and the warning text shows the failure message.
            try
            {
                Load();
                _warningText.Visibility = ViewStates.Invisible;
            }
            catch (System.Exception ex)
            {
                Trace.TraceError($"Exception: {ex.Message}");
                _logView.Visibility = ViewStates.Invisible;
                _warningText.Text = Helpers.LogLoadingFailed;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            Activity.MenuInflater.Inflate(Resource.Menu.rom_dump, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.romDump_item_flashSelectedFile:
                    FlashRom();
                    break;
                case Resource.Id.romDump_item_emailSelectedFile:
                    DeleteRom();
                    break;
            }

            // Handled items still pass through to the base handler, whose result is returned.
            return base.OnOptionsItemSelected(item);
        }

        void Load()
        {
            List<QuickListItem> items = new List<QuickListItem>
            {
                new QuickListHeader(Helpers.OBDInterface)
            };

            // The archive is disposed right after its two entries are read, before the file size
            // is measured.
            using (PackedArchive log = PackedArchive.OpenFile(_path, true))
            {
                items.Add(new QuickListNameValue(Helpers.DeviceType, log.GetString(Helpers.DeviceType), null));
                items.Add(new QuickListNameValue(Helpers.InterfaceVersion, log.GetString(Helpers.InterfaceVersion), null));
            }

            // The size comes from the file on disk rather than from the archive's contents.
            string fileSize = SizeFormatter.ToHumanReadableSize((ulong)new File(_path).Length());

            items.Add(new QuickListNameValue(Helpers.FileSize, fileSize, null));

            _listAdapter = new QuickListAdapter(Activity, items.ToArray());
            _logView.Adapter = _listAdapter;
        }

        void FlashRom()
        {
            LoaderSettings settings = new LoaderSettings(ProcessingStep.Step4, _path, false);
            FlashFile(settings);
        }

        void DeleteRom()
        {
            // The negative button's empty delegate only closes the dialog, so nothing is deleted
            // unless OK is pressed.
            new AlertDialog.Builder(Activity).SetMessage(Helpers.SendRomDumpLog).SetPositiveButton(Helpers.OK, DeleteRomClicked).SetNegativeButton(Helpers.Cancel, delegate { }).Create().Show();
        }

        void DeleteRomClicked(object s, DialogClickEventArgs e)
        {
            TuningFiles.DeleteFile(new LoaderSettings(ProcessingStep.Step4, _path, false));
            // The result code is set before Finish so the starting activity receives it.
            Activity.SetResult(Result.FirstUser);
            Activity.Finish();
        }
    }
}
