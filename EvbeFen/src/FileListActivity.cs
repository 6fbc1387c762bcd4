/*
 * Shows a menu of file categories, each row with a count of its files, and opens a list of the
 * matching folder when a row is tapped. OnCreate finds the list view and wires the click handler.
 * OnResume then rebuilds the adapter, so the counts are recomputed each time the screen comes
 * back. The click handler looks up the tapped row in that adapter and, from the row's id, either
 * starts the dashboard screen or passes a folder path and list type to MyFilesActivity.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;

[Activity(Label = "My files")]
internal class FileListActivity : PresenterActivity
{
    /// <summary>
    /// Set in OnCreate; InitAdapter assigns its adapter, so OnCreate must have run with the same
    /// flag result first.
    /// </summary>
    private ListView mListView;

    /// <summary>
    /// Replaced on every resume; the click handler indexes it by position, so it must be the
    /// adapter the list is showing.
    /// </summary>
    private QuickListAdapter mMainMenuAdapter;

    /// <summary>
    /// Called when the activity is first created.
    /// </summary>
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // When the inherited redirect flag is set, no layout or list view is set up here, and
        // OnResume skips adapter setup on the same flag.
        if (IsLaunchRedirected)
            return;

        // Set our view from our layout resource.
        SetContentView(Resource.Layout.main);

        // Find our list view.
        mListView = FindViewById<ListView>(Resource.Id.mainPage_listView);

        // Sign up for item click events.
        mListView.ItemClick += OnItemClickHandler;

        // Set the contents of our toolbar
        SetActionBar(FindViewById<Toolbar>(Resource.Id.action_toolbar));
    }


    /// <summary>
    /// Called when the activity resumes.
    /// </summary>
    protected override void OnResume()
    {
        base.OnResume();

        // Without this check InitAdapter would use a list view that OnCreate never found.
        if (IsLaunchRedirected)
            return;

        // Rebuilding here rather than in OnCreate refreshes the counts after returning from a
        // screen where files may have changed.
        InitAdapter();
    }


    /// <summary>
    /// Initialise the list view adapter.
    /// </summary>
    private void InitAdapter()
    {
        // Each processing step picks which category TuningFiles counts, and the number is turned
        // into the text of the row's value column; dashboards are counted by their own store
        // instead.
        string sTxt_myDownloadedFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.File2));
        string sTxt_myOriginalFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.Bytes));
        string sTxt_myModifiedFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.Text2));
        string sTxt_myDashboards = string.Format("{0}", DashboardFileStore.CountDashboards());
        string sTxt_myLoggerFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.Step3));
        string sTxt_myMapFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.Image));
        string sTxt_myBenchFiles = string.Format("{0}", TuningFiles.CountFiles(ProcessingStep.Video));

        // Row order sets the positions the click handler receives, but the handler switches on the
        // row ids (the last argument here), not on the position.
        QuickListItem[] items = new QuickListItem[]{
            new QuickListImageNameValue(Resource.Drawable.my_files, BuildConfig.sMyFilesFolder, sTxt_myDownloadedFiles, BuildConfig.sIdMyFilesDownloaded),
            new QuickListImageNameValue(Resource.Drawable.file_original, BuildConfig.sMyOriginalFilesFolderFullName, sTxt_myOriginalFiles, BuildConfig.sIdMyFilesOriginal),
            new QuickListImageNameValue(Resource.Drawable.file_modified, BuildConfig.sMyModifiedFilesFolderFullName, sTxt_myModifiedFiles, BuildConfig.sIdMyFilesModified),
            new QuickListImageNameValue(Resource.Drawable.file_dashboards, BuildConfig.sMyDashboardsFolderFullName, sTxt_myDashboards, BuildConfig.sIdMyFilesDashboards),
            new QuickListImageNameValue(Resource.Drawable.file_logs, BuildConfig.sMyLoggerFilesFolderFullName, sTxt_myLoggerFiles, BuildConfig.sIdMyFilesLogs),
            new QuickListImageNameValue(Resource.Drawable.file_benchfiles, BuildConfig.sMyBenchFilesFolderFullName, sTxt_myBenchFiles, BuildConfig.sIdMyFilesBenchMaps),
            new QuickListImageNameValue(Resource.Drawable.file_maps, BuildConfig.sMyMapFilesFolderFullName, sTxt_myMapFiles, BuildConfig.sIdMyFilesMaps)
        };

        mMainMenuAdapter = new QuickListAdapter(this, items);
        mListView.Adapter = mMainMenuAdapter;
    }


    /// <summary>
    /// Handler for OnItemClick events on the ListView.
    /// </summary>
    private void OnItemClickHandler(object sender, AdapterView.ItemClickEventArgs e)
    {
        // First get the tag attribute from the item that was clicked and
        // cast it to a string.
        string id = (string)mMainMenuAdapter[e.Position].Tag;

        // A row without a tag is ignored; a tag that is not a string would make the cast above
        // throw.
        if (id == null)
            return;

        // Switch on the item id
        switch (id)
        {
            // Each folder case passes a fixed list type number and a folder path, both carried
            // unchanged as intent extras.
            case BuildConfig.sIdMyFilesOriginal:
                if (id == BuildConfig.sIdMyFilesOriginal)
                {
                    ShowFolderActivity(1, BuildConfig.sMyOriginalFilesFolderFullName);
                }
                break;

            case BuildConfig.sIdMyFilesDashboards:
                if (id == BuildConfig.sIdMyFilesDashboards)
                {
                    // Dashboards open their own activity with no extras instead of the generic
                    // folder list.
                    StartActivityOnce(typeof(DashboardFilesActivity));
                }
                break;

            case BuildConfig.sIdMyFilesBenchMaps:
                if (id == BuildConfig.sIdMyFilesBenchMaps)
                {
                    ShowFolderActivity(5, BuildConfig.sMyBenchFilesFolderFullName);
                }
                break;

            case BuildConfig.sIdMyFilesMaps:
                if (id == BuildConfig.sIdMyFilesMaps)
                {
                    ShowFolderActivity(4, BuildConfig.sMyMapFilesFolderFullName);
                }
                break;

            case BuildConfig.sIdMyFilesLogs:
                if (id == BuildConfig.sIdMyFilesLogs)
                {
                    ShowFolderActivity(3, BuildConfig.sMyLoggerFilesFolderFullName);
                }
                break;

            case BuildConfig.sIdMyFilesModified:
                if (id == BuildConfig.sIdMyFilesModified)
                {
                    ShowFolderActivity(2, BuildConfig.sMyModifiedFilesFolderFullName);
                }
                break;

            case BuildConfig.sIdMyFilesDownloaded:
                if (id == BuildConfig.sIdMyFilesDownloaded)
                {
                    // Opens the device downloads path, while this row's label shows
                    // sMyFilesFolder.
                    ShowFolderActivity(0, BuildConfig.sDeviceDownloadsPath);
                }
                break;

            // Any id not listed above does nothing.
            default:
                break;
        }
    }


    /// <summary>
    /// Opens the file list for the given folder.
    /// </summary>
    private void ShowFolderActivity(int nListType, string sFolderName)
    {
        var intent = new Android.Content.Intent(this, typeof(MyFilesActivity));

        // The extra keys are plain string literals, so renaming one here needs the same change
        // wherever the receiver reads them.
        intent.PutExtra("folderFilter", sFolderName);
        intent.PutExtra("listType", nListType);

        StartActivityOnce(intent);
    }
}
