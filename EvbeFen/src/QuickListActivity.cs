/*
 * Shows a list made of an entry for the original file, a header, and one entry per catalog module
 * that has a protocol type, then routes each tap by the item's string tag. OnCreate fills
 * flashableFiles before SetList builds the list, and SetList and the click handler both read it.
 * listItems keeps the adapter's order, so a click position indexes it directly. Picking the
 * original entry passes a chain of checks, each ending in a dialog on failure, before
 * SendVehicleInfoActivity opens; picking a module opens FlashFileListActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using DrareTo.Droid;
using DrareTo.ViewModels;
using System.Collections.Generic;
using System.Linq;

[Activity(Label = "Program ECU")]
class QuickListActivity : PresenterActivity
{
    private QuickListItem[] listItems;
    private ListView listView;
    EcuDefinition[] flashableFiles;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // On a redirected launch, no layout, module array or click handler is set up.
        if (IsLaunchRedirected)
            return;

        SetContentView(Resource.Layout.activity_flash);
        var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
        SetActionBar(toolbar);

        // Only modules with a protocol type are listed, and only they are checked for calibration
        // IDs in HasAllOriginalFiles.
        flashableFiles = LoggingPreferencesManager.Instance.Catalog.Modules.Where(f => f.HasProtocolType).ToArray();
        listView = FindViewById<ListView>(Resource.Id.quickListView);
        listView.ItemClick += ListView_ItemClick;
        SetList();
    }

    private void SetList()
    {
        var items = new List<QuickListItem>();
        // The click handler tests this tag before looking up modules, so a module whose FamilyName
        // equals ORIGINAL_FILE would be routed as the original entry.
        items.Add(new QuickListText(MainViewModel.ORIGINAL_FILE, MainViewModel.ORIGINAL_FILE));
        items.Add(new QuickListHeader(Resources.GetString(Resource.String.recent_files_title)));

        foreach (var file in flashableFiles)
        {
            // FamilyName is the tag, so two modules with the same FamilyName resolve to the first
            // of them on click.
            items.Add(new QuickListText(file.FamilyName, file.FamilyName));
        }
        // Positions run 0 for the original entry, 1 for the header and 2 onward for modules, so a
        // tap at position 3 resolves to the second module.
        listItems = items.ToArray();
        listView.Adapter = new QuickListAdapter(this, listItems);
    }

    /// <summary>
    /// A const id is needed here because a switch case label must be constant.
    /// </summary>
    const int MENU_REFRESH = Resource.Id.action_refresh;

    public override bool OnCreateOptionsMenu(IMenu menu)
    {
        MenuInflater.Inflate(Resource.Menu.refresh_menu, menu);
        return base.OnCreateOptionsMenu(menu);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        switch (item.ItemId)
        {
            case MENU_REFRESH:
                var intent = new Android.Content.Intent(this, typeof(WebViewActivity));
                intent.PutExtra("nextAction", "REFRESH");
                intent.PutExtra("nextActivity", "FlashActivity");
                StartActivityOnce(intent);
                break;

        }
        return base.OnOptionsItemSelected(item);
    }

    private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
        // If the tag is null, the original-entry test fails and the lookup below runs.
        string tag = (string)listItems[e.Position].Tag;

        if ((tag != null) && (tag == MainViewModel.ORIGINAL_FILE))
        {
            HandleOriginalFileSelected();
            return;
        }

        // When no module matches the tag, the tap does nothing.
        EcuDefinition? selected = flashableFiles.FirstOrDefault(f => f.FamilyName == tag);
        if (selected == null)
            return;

        HandleFlashFileSelected(selected);
    }

    private void HandleOriginalFileSelected()
    {
        // The checks run in this order, and only the first failure is shown, so a user missing
        // calibration IDs never sees the tuner or login dialogs.
        bool hasAllOriginalFiles = HasAllOriginalFiles();

        if (!hasAllOriginalFiles)
        {
            HandleMissingOriginalFiles();
            return;
        }

        if (LoggingPreferencesManager.Instance.SelectedName == null)
        {
            HandleNoSelectedName();
            return;
        }

        if (LoggingPreferencesManager.Instance.Settings.Tuner.Id == -1)
        {
            DialogHelper.ShowNoTunerDialog(this);
            return;
        }

        if (LoggingPreferencesManager.Instance.Settings.Account.AccessToken == null)
        {
            DialogHelper.ShowNotLoggedInDialog(this);
            return;
        }

        StartActivityOnce(typeof(SendVehicleInfoActivity));
    }

    private bool HasAllOriginalFiles()
    {
        // All returns true on an empty array, so with no flashable modules this check passes.
        return flashableFiles.All(f => LoggingPreferencesManager.Instance.CalibrationIds.ContainsKey(f));
    }

    private void HandleMissingOriginalFiles()
    {
        string menuTitle = Resources.GetString(Resource.String.no_original_ecu_file_title);
        string menuMessage = Resources.GetString(Resource.String.no_original_ecu_file);
        ShowNotifyDialog(menuTitle, menuMessage);
    }

    private void HandleNoSelectedName()
    {
        string menuTitle = Resources.GetString(Resource.String.flash_ecu);
        string menuMessage = Resources.GetString(Resource.String.flash_original_ecu_dialog);
        ShowNotifyDialog(menuTitle, menuMessage);
    }

    private void ShowNotifyDialog(string title, string message)
    {
        AlertDialog.Builder dialog = new AlertDialog.Builder(this).SetTitle(title).SetMessage(message);
        // The click handler is empty, so the button only closes the dialog.
        dialog.SetNeutralButton(Resources.GetString(Resource.String.dialog_button_ok), (object sender, DialogClickEventArgs args) => { });
        dialog.Create().Show();
    }

    private void HandleFlashFileSelected(EcuDefinition selectedFile)
    {
        Intent intent = new Intent(this, typeof(FlashFileListActivity));
        // The ECU type travels as an int under "param.flashType", so the receiving activity must
        // cast it back.
        intent.PutExtra("param.flashType", (int)selectedFile.EcuType);
        StartActivityOnce(intent);
    }
}
