/*
 * Shows a detail list for one calibration entry (CalibrationId, which must be set before the view
 * loads), built from SettingsManager lookups keyed by that entry. The rows cover the software
 * title, the map name and, when the entry has a profile, either a tester-mode row or the
 * availability profile plus dealer rows. Dealer rows come from a local PageCache when present.
 * Otherwise UpdateDealerDetailsAsync fetches them after the adapter is set and appends them. The
 * currentCTS field links that fetch to ViewWillDisappear, which cancels it.
 */
using Android.Graphics;
using Android.Widget;
using EvbeFen;
using EvbeFen.Android;
using EvbeFen.Android.Viewtiful;
using DrareTo.Droid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

class DealerDetailPage : HudViewControllerBase
{
    /// <summary>
    /// Backs the adapter and is indexed by OnItemClicked, so it must always be replaced together
    /// with the adapter to keep positions aligned.
    /// </summary>
    QuickListItem[] availabilityItems;
    /// <summary>
    /// Assigned only in the tester-mode branch, so it stays null for other entries.
    /// </summary>
    String vrn;
    /// <summary>
    /// Non-null only while a dealer fetch is running, so ViewWillDisappear has something to cancel.
    /// </summary>
    CancellationTokenSource currentCTS;

    protected override int LayoutId => Resource.Layout.list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)]
    ListView AvailableListView { get; set; }

    public EcuInfo2 CalibrationId { get; set; }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        // Set up the list view
        AvailableListView.ItemClick += OnItemClicked;
        InsetsExtensions.SetInsetsPadding(AvailableListView, ViewFlags.Left | ViewFlags.Right | ViewFlags.Selectable);
        // Reads CalibrationId without a null check, so the property must be assigned before the
        // view loads.
        PopulateSettingsView();
    }

    public override void ViewWillDisappear(bool animated)
    {
        // Stops a pending dealer fetch so it does not rebuild the list after the page leaves; null
        // when no fetch was started.
        currentCTS?.Cancel();

        base.ViewWillDisappear(animated);
    }

    /// <summary>
    /// Populate the listview adapter
    /// </summary>
    void PopulateSettingsView()
    {
        // These carry a cache miss out of the nested branches so the fetch starts only once the
        // base rows are in the adapter.
        bool fetchDealer = false;
        uint dealerId = 0;

        // Create an array of quick list items
        List<QuickListItem> availabilityItemsList = new List<QuickListItem>();
        availabilityItemsList.Add(new QuickListHeader(StringTable.GetString(81978)));

        //Get the name
        string name = CalibrationId.CalibrationIdKind == CalibrationIdType.SSM ? Strings.title_reflash : Strings.title_re_rent;
        // On a miss TryGetValue leaves realRomName null, which the ?? below turns into the unknown
        // label.
        SettingsManager.Instance.ItemNames.TryGetValue(CalibrationId, out string realRomName);

        // Software title.
        availabilityItemsList.Add(new QuickListNameValue(name, realRomName ?? Strings.label_unknown));

        // Map name.
        SettingsManager.Instance.ItemData.TryGetValue(CalibrationId, out string mapName);
        if(mapName != null)
            availabilityItemsList.Add(new QuickListNameValue(Strings.label_map_name, mapName));

        if (CalibrationId.HasProfile)
        {
            SettingsManager.Instance.ItemTitles.TryGetValue(CalibrationId, out string title);

            // Tester mode with a stored title adds one red row and keeps the title in vrn for the
            // click alert, and skips every profile and dealer row.
            if (title != null && SettingsManager.Instance.Settings.TesterMode)
            {
                vrn = title;
                availabilityItemsList.Add(new QuickListNameValue(Strings.title_available, StringTable.GetString(83801), StringTable.GetString(83795)) { ValueColor = Color.Red });
            }
            else
            {
                // A missing state falls back to DeviceProfile.Blank, so the reads below never
                // touch a null profile.
                if (!SettingsManager.Instance.ItemStates.TryGetValue(CalibrationId, out DeviceProfile profile))
                    profile = DeviceProfile.Blank;

                availabilityItemsList.Add(new QuickListNameValue(Strings.title_available, profile.Enabled ? Strings.label_YES : Strings.label_NO));

                if (profile.Key != null)
                {
                    availabilityItemsList.Add(new QuickListNameValue(Strings.label_expires, profile.Key.Date.ToShortDateString()));
                    availabilityItemsList.Add(new QuickListNameValue(StringTable.GetString(83869), profile.Key.DealerId.ToString(StringTable.GetString(83860))));
                }

                if (profile.Enabled)
                {
                    availabilityItemsList.Add(new QuickListHeader(Strings.title_available));
                    // A zero Flags value shows a fixed string instead of the digit.
                    availabilityItemsList.Add(new QuickListNameValue(StringTable.GetString(83857), profile.Flags == 0 ? StringTable.GetString(83544) : profile.Flags.ToString()));

                    if (CalibrationId.Kind == default)
                        availabilityItemsList.Add(new QuickListNameValue(StringTable.GetString(83530), profile.HasCapabilities ? StringTable.GetString(83244) : StringTable.GetString(83562)));
                }

                // Cached dealer rows are appended now; on a miss only the id is kept for the
                // background fetch.
                if (profile.Key != null)
                {
                    dealerId = profile.Key.DealerId;
                    if (GetDealerDetails(dealerId, out var moreDetails))
                    {
                        availabilityItemsList.AddRange(moreDetails);
                    }
                    else
                    {
                        fetchDealer = true;
                    }
                }
            }
        }

        availabilityItems = availabilityItemsList.ToArray();
        AvailableListView.Adapter = new QuickListAdapter(Activity, availabilityItems);

        // Started last so its Concat appends after the rows above; Forget drops the task, and its
        // exceptions are caught inside the method.
        if (fetchDealer)
            TaskExtensions.Forget(UpdateDealerDetailsAsync(dealerId));
    }

    void OnItemClicked(object sender, AdapterView.ItemClickEventArgs e)
    {
        var item = availabilityItems[e.Position];
        var tag = item.Tag as string;
        if (tag == StringTable.GetString(83410))
        {
            ShowAlert(StringTable.GetString(83057), vrn);
        }
    }

    /// <summary>
    /// Cache-only twin of UpdateDealerDetailsAsync. The id keys a Dongle, whose own DealerId keys
    /// the Dealer and its logo bytes. A miss at either step returns false so the caller schedules a
    /// fetch.
    /// </summary>
    bool GetDealerDetails(uint DealerId, out IEnumerable<QuickListItem> details)
    {
        details = null;

        PageCache db = new PageCache();

        if (!db.TryGetItem(DealerId, out Dongle dongle))
            return false;

        if (!db.TryGetPage(dongle.DealerId, out Dealer dealer))
            return false;

        Bitmap logoBitmap = null;

        if (dealer.HasLogo)
        {
            byte[] dealerLogo;
            // The return value is ignored; the null check below covers a missing logo.
            db.TryGetPageBytes(dongle.DealerId, out dealerLogo);

            if (dealerLogo != null)
            {
                // DecodeByteArray returns null for undecodable bytes, in which case no logo row is
                // added.
                logoBitmap = BitmapFactory.DecodeByteArray(dealerLogo, 0, dealerLogo.Length);
            }
        }

        var list = new List<QuickListItem>();

        // Dealer header.
        list.Add(new QuickListHeader(Strings.label_dealer_details));

        // Add Dealer Name
        list.Add(new QuickListNameValue(Strings.label_dealer_name, dealer.Name));

        if (logoBitmap != null)
        {
            list.Add(new QuickListLogo(logoBitmap));
        }

        details = list;
        return true;
    }

    async Task UpdateDealerDetailsAsync(uint dealerId)
    {
        // Kept in the field so ViewWillDisappear can cancel every awaited call below.
        currentCTS = new CancellationTokenSource();

        try
        {
            var dr = new PageCache();

            Dongle dongle = await dr.GetItemAsync(dealerId, currentCTS.Token);

            // A null result adds nothing and leaves the list as it was.
            if (dongle == null)
                return;

            Dealer dealer = await dr.GetPageAsync(dongle.DealerId, currentCTS.Token);

            if (dealer == null)
                return;

            Bitmap logo = null;

            if (dealer.HasLogo)
            {
                byte[] logoData = await dr.GetPageBytesAsync(dongle.DealerId, currentCTS.Token);

                if (logoData != null)
                {
                    logo = BitmapFactory.DecodeByteArray(logoData, 0, logoData.Length);
                }
            }

            var list = new List<QuickListItem>();

            // Dealer header.
            list.Add(new QuickListHeader(Strings.label_dealer_details));

            // Add Dealer Name
            list.Add(new QuickListNameValue(Strings.label_dealer_name, dealer.Name));

            if (logo != null)
            {
                list.Add(new QuickListLogo(logo));
            }

            // Appends rather than replaces, so with 7 base rows plus a header, name and logo the
            // list grows to 10; a fresh adapter is needed for the new array.
            availabilityItems = availabilityItems.Concat(list).ToArray();
            AvailableListView.Adapter = new QuickListAdapter(Activity, availabilityItems);

            logo = null;
            dongle = null;
            dealer = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (System.Net.WebException)
        {
        }
        catch (Exception)
        {
        }

        // Reached after a full run or a caught exception, clearing the source so a later disappear
        // has nothing to cancel.
        currentCTS = null;
    }
}
