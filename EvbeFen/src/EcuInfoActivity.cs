/*
 * Shows details for one ECU module picked by an integer index from the launching intent. It lists
 * the module's calibration ID and, for modules that require a VIN match, details from the stored
 * image record and the dealer linked to its dongle serial. PopulateList builds the shared items
 * array and binds it to the list view. Dealer rows come from a synchronous lookup in
 * TryGetDealerItems; if that fails, LoadDealerAsync fetches them, appends them to items and
 * rebinds the adapter. OnStop cancels any such fetch through the shared cancellation field.
 */
using EvbeFen.WebApi.DealerLocator;

[Android.App.Activity(Label = "ECU info")]
internal class EcuInfoActivity : PresenterActivity
{
    private EvbeFen.Android.QuickListItem[] items;
    private System.Threading.CancellationTokenSource cancellation;
    private EcuDefinition ecu;
    private EcuDefinition Ecu
    {
        get
        {
            return ecu;
        }
        set
        {
            ecu = value;
        }
    }
    protected override void OnCreate(Android.OS.Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        // A redirected launch returns before the layout is set, so Ecu stays unset and no list is
        // built.
        if (IsLaunchRedirected)
        {
            return;
        }
        SetContentView(Resource.Layout.ecu_info);
        // A missing extra yields -1, which goes straight to the Modules indexer.
        Ecu = LoggingPreferencesManager.Instance.Catalog.Modules[Intent.GetIntExtra(ResourceText.GetString(843895), -1)];
        SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.ActionBarToolbar));
        PopulateList();
    }
    protected override void OnStop()
    {
        // The null check is needed because cancellation is only set while LoadDealerAsync is
        // running.
        cancellation?.Cancel();
        base.OnStop();
    }
    private void PopulateList()
    {
        // These two carry the dealer decision out of the VIN branch to the fetch at the end of the
        // method.
        var loadDealer = false;
        var dongleSerial = 0u;
        var list = new System.Collections.Generic.List<EvbeFen.Android.QuickListItem>();
        list.Add(new EvbeFen.Android.QuickListHeader(ResourceText.GetString(843878)));
        // An SSM calibration format gets one label; every other format gets the other.
        var label = Ecu.CalibrationIdFormat == EvbeFen.CalibrationIdType.SSM ? ResourceText.GetString(843860) : ResourceText.GetString(843870);
        // When no ID is stored, value stays null and the fallback text below is shown.
        LoggingPreferencesManager.Instance.CalibrationIds.TryGetValue(Ecu, out var value);
        list.Add(new EvbeFen.Android.QuickListNameValue(label, value ?? ResourceText.GetString(843853), null));
        if (Ecu.RequiresVinMatch)
        {
            // A missing record is replaced by ImageDescriptor.Empty, so the reads below need no
            // null check on image, though Header may still be null.
            if (!LoggingPreferencesManager.Instance.Records.TryGetValue(Ecu, out var image))
            {
                image = ImageDescriptor.Empty;
            }
            list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(843841), image.IsCompressed ? ResourceText.GetString(843831) : ResourceText.GetString(843833), null));
            if (image.Header != null)
            {
                list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(843809), image.Header.Timestamp.ToShortDateString(), null));
                list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(843802), image.Header.DongleSerial.ToString(ResourceText.GetString(843797)), null));
            }
            if (image.IsCompressed)
            {
                list.Add(new EvbeFen.Android.QuickListHeader(ResourceText.GetString(843841)));
                // A size of 0 is shown as a text, not as the digit.
                list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(843798), image.Size == 0 ? ResourceText.GetString(843790) : image.Size.ToString(), null));
                // The primary-key row appears only for ECM modules.
                if (Ecu.EcuType == EvbeFen.EcuType.Ecm)
                {
                    list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(843778), image.HasPrimaryKey ? ResourceText.GetString(844275) : ResourceText.GetString(844286), null));
                }
            }
            // Dealer rows depend on the header's dongle serial, so without a header there are no
            // dealer rows and no fetch.
            if (image.Header != null)
            {
                dongleSerial = image.Header.DongleSerial;
                if (TryGetDealerItems(dongleSerial, out var dealerItems))
                {
                    list.AddRange(dealerItems);
                }
                else
                {
                    loadDealer = true;
                }
            }
        }
        // Kept in a field because LoadDealerAsync later appends to this array.
        items = list.ToArray();
        FindViewById<Android.Widget.ListView>(Resource.Id.ListItems).Adapter = new EvbeFen.Android.QuickListAdapter(this, items);
        if (loadDealer)
        {
            // Runs without awaiting, so the method returns and the list shows at once;
            // LoadDealerAsync catches its own exceptions.
            TaskExtensions.Forget(LoadDealerAsync(dongleSerial));
        }
    }
    /// <summary>
    /// Returns false if either the dongle or the dealer lookup fails, which makes PopulateList
    /// start the network fetch. A missing logo does not cause failure; the result is then just a
    /// header and the name row.
    /// </summary>
    private bool TryGetDealerItems(uint dongleSerial, out System.Collections.Generic.IEnumerable<EvbeFen.Android.QuickListItem> dealerItems)
    {
        dealerItems = null;
        var client = new DealerLocatorClient();
        if (!client.TryGetDongle(dongleSerial, out EvbeFen.WebApi.DealerLocator.Dongle dongle))
        {
            return false;
        }
        if (!client.TryGetDealer(dongle.DealerId, out EvbeFen.WebApi.DealerLocator.Dealer dealer))
        {
            return false;
        }
        Android.Graphics.Bitmap logo = null;
        if (dealer.HasLogo)
        {
            // Only a non-null logoData decides whether a logo is decoded.
            client.TryGetDocument(dongle.DealerId, out byte[] logoData);
            if (logoData != null)
            {
                logo = Android.Graphics.BitmapFactory.DecodeByteArray(logoData, 0, logoData.Length);
            }
        }
        var list = new System.Collections.Generic.List<EvbeFen.Android.QuickListItem>();
        list.Add(new EvbeFen.Android.QuickListHeader(ResourceText.GetString(844266)));
        list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(844279), dealer.Name, null));
        if (logo != null)
        {
            list.Add(new EvbeFen.Android.QuickListLogo(logo));
        }
        dealerItems = list;
        return true;
    }
    private async System.Threading.Tasks.Task LoadDealerAsync(uint dongleSerial)
    {
        // A new source is made for each fetch so OnStop can cancel this run.
        cancellation = new System.Threading.CancellationTokenSource();
        try
        {
            var client = new DealerLocatorClient();
            var dongle = await client.FetchDongleAsync(dongleSerial, cancellation.Token);
            // A null dongle or dealer ends the fetch quietly and leaves the list as built.
            if (dongle == null)
            {
                return;
            }
            var dealer = await client.FetchDealerAsync(dongle.DealerId, cancellation.Token);
            if (dealer == null)
            {
                return;
            }
            Android.Graphics.Bitmap logo = null;
            if (dealer.HasLogo)
            {
                var logoData = await client.FetchDocumentAsync(dongle.DealerId, cancellation.Token);
                if (logoData != null)
                {
                    logo = Android.Graphics.BitmapFactory.DecodeByteArray(logoData, 0, logoData.Length);
                }
            }
            var list = new System.Collections.Generic.List<EvbeFen.Android.QuickListItem>();
            list.Add(new EvbeFen.Android.QuickListHeader(ResourceText.GetString(844263)));
            list.Add(new EvbeFen.Android.QuickListNameValue(ResourceText.GetString(844256), dealer.Name, null));
            if (logo != null)
            {
                list.Add(new EvbeFen.Android.QuickListLogo(logo));
            }
            // Dealer rows go after the existing rows. A new adapter is set because items now
            // refers to a new array.
            items = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(items, list));
            FindViewById<Android.Widget.ListView>(Resource.Id.ListItems).Adapter = new EvbeFen.Android.QuickListAdapter(this, items);
        }
        catch (System.OperationCanceledException)
        {
        }
        catch (System.Net.WebException)
        {
        }
        catch (System.Exception)
        {
        }
        // Cleared on every exit, including after a caught exception or cancellation, so a later
        // OnStop has nothing to cancel.
        cancellation = null;
    }
    public EcuInfoActivity()
    {
    }
}
