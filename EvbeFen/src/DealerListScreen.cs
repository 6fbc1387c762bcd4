/*
 * Lists the current profile's active channels with their live sample values and shows the dealer's
 * logo above them. Init subscribes to the processor's sample, connection and error events and
 * builds the entries before ViewDidLoad wraps them in an adapter; DeInit cancels any logo load and
 * unsubscribes. ViewWillAppear chooses between the list and the loading label, then tries the page
 * cache synchronously before falling back to an asynchronous load. Edits made in the list go back
 * to the processor through OnItemChanged, while incoming samples are written into the same entries
 * and the adapter is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using EvbeFen.Android.Viewtiful;

class DealerListScreen : HudViewControllerBase
{
    /// <summary>
    /// Built once in Init; OnSamplesChanged writes into these entries by position.
    /// </summary>
    private List<LogParamEntry> entries;
    private ItemListAdapter2 adapter;
    /// <summary>
    /// Non-null only while LoadLogoAsync is running, so DeInit cancels only a load that is still
    /// pending.
    /// </summary>
    private CancellationTokenSource logoCancellation;
    private Bitmap dealerLogo;
    /// <summary>
    /// Tracks which state was last shown so RestoreViewState can show the same one again.
    /// </summary>
    private bool isLoading;

    protected override int LayoutId => Resource.Layout.dealer_list_screen;
    protected override int ToolbarId => Resource.Id.screen_toolbar;

    [Bind(Resource.Id.item_list)] private ListView HistoryListView { get; set; }
    [Bind(Resource.Id.logo_image)] private ImageView DealerLogoImageView { get; set; }
    [Bind(Resource.Id.empty_label)] private TextView StatusTextView { get; set; }
    private SampleProcessor Processor { get; set; }

    public override void Init()
    {
        base.Init();

        // A null processor leaves the entries empty and the screen in its loading state, with no
        // events subscribed.
        Processor = (SampleProcessor)SettingsManager.Instance.CurrentProcessor;

        Title = StringTable.GetString(85661);

        if (Processor != null)
        {
            SetKeepScreenOn(true);
            Processor.SamplesChanged += OnSamplesChanged;
            Processor.ConnectionChanged += OnConnectionChanged;
            Processor.ErrorOccurred += OnError;
        }

        // Must run before ViewDidLoad, which builds the adapter from these entries.
        BuildEntries();
    }

    public override void DeInit()
    {
        // Cancels the token that the pending logo load passes to its cache calls.
        logoCancellation?.Cancel();
        if (Processor != null)
        {
            Processor.SamplesChanged -= OnSamplesChanged;
            Processor.ConnectionChanged -= OnConnectionChanged;
            Processor.ErrorOccurred -= OnError;
        }
        SetKeepScreenOn(false);
        base.DeInit();
    }

    public override void LoadView()
    {
        base.LoadView();

        var listView = (ListView) View.FindViewById<ListView>(Resource.Id.item_list);
        var footerView = Activity.LayoutInflater.Inflate(Resource.Layout.dealer_list_screen_footer, null);
        listView.AddFooterView(footerView);
    }

    public override void ViewDidLoad()
    {
        base.ViewDidLoad();

        DealerLogoImageView.Visibility = ViewStates.Gone;
        adapter = new ItemListAdapter2(Activity, entries.ToArray());
        HistoryListView.Adapter = adapter;
        
        InsetsExtensions.SetInsetsPadding(HistoryListView, ViewFlags.PaddingBottom | ViewFlags.NoClipToPadding | ViewFlags.Selectable);
        
        adapter.ItemChanged += OnItemChanged;
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewWillAppear(animated);

        // Skipped while the IsMovingToParentViewController flag is set.
        if (!IsMovingToParentViewController)
        {
            if(Processor != null)
                ShowList();
            else
                ShowLoading();
            
            var entry = SettingsManager.Instance.CurrentProfile.Key;
            if (entry != null)
            {
                // A true result also covers a dealer without a logo, so no async fetch starts and
                // dealerLogo keeps its previous value.
                if (TryLoadCachedLogo(entry.Checksum))
                {
                    DealerLogoImageView.SetImageBitmap(dealerLogo);
                    DealerLogoImageView.Visibility = ViewStates.Visible;
                    return;
                }

                // Started without awaiting; LoadLogoAsync catches its own exceptions.
                TaskExtensions.Forget(LoadLogoAsync(entry.Checksum));
            }
        }
    }
    
    public override void RestoreViewState()
    {
        base.RestoreViewState();
        
        //need to ensure visibility is restored after onsaveinstancestate
        if (isLoading)
        {
            ShowLoading();
        }
        else
        {
            ShowList();
        }

        if (dealerLogo != null)
        {
            DealerLogoImageView.SetImageBitmap(dealerLogo);
            DealerLogoImageView.Visibility = ViewStates.Visible;
        }
    }
    
    public override void ViewWillDetachFromActivity()
    {
        HistoryListView.Adapter = null;
        
        base.ViewWillDetachFromActivity();

        // Unsubscribing stops the detached adapter from pushing edits to the processor.
        adapter.ItemChanged -= OnItemChanged;
        adapter = null;
    }

    private void BuildEntries()
    {
        entries = new List<LogParamEntry>();

        if (Processor == null)
            return;

        var profile = SettingsManager.Instance.CurrentProfile;
        var count = profile.Channels.Length;
        // The samples are read by channel position, so the array must be at least as long as
        // Channels.
        var samples = Processor.GetSamples();
        for (int i = 0; i < count; ++i)
        {
            // Channels of kind 0 are left out, but Index keeps the profile position: kinds [1, 0,
            // 2] give entries with Index 0 and 2, matching the sample indices.
            if (profile.Channels[i].Kind == 0) continue;
            entries.Add(new LogParamEntry
            {
                Name = profile.Labels[i],
                Descriptor = profile.Channels[i],
                Index = i,
                Scale = samples[i]
            });
        }
    }

    private void OnError(object sender, string message)
    {
        ShowError(message);
    }

    private void OnConnectionChanged(object sender, bool connected)
    {
        if (connected)
            ShowList();
        else
            ShowLoading();
    }

    private void OnSamplesChanged(object sender, float[] samples)
    {
        if (entries != null)
        {
            for (int i = 0; i < entries.Count; ++i)
            {
                var entry = entries[i];
                // Each entry's Index points into the full sample array, not into the entries list.
                entry.Scale = samples[entry.Index];
            }
        }
        // The adapter is null before ViewDidLoad and after detaching, and then only the entries
        // are updated.
        adapter?.NotifyDataSetChanged();
    }

    private void OnItemChanged(object sender, LogParamEntry item)
    {
        // Entries exist only when a processor was present in BuildEntries, so Processor is set
        // whenever this handler fires.
        Processor.SetSample(item.Index, item.Scale);
    }
    
    private void ShowLoading()
    {
        StatusTextView.Text = StringTable.GetString(85714);
        HistoryListView.Visibility = ViewStates.Invisible;
        isLoading = true;
        StatusTextView.Visibility = ViewStates.Visible;
    }

    private void ShowList()
    {
        StatusTextView.Text = "";
        StatusTextView.Visibility = ViewStates.Invisible;
        HistoryListView.Visibility = ViewStates.Visible;
        isLoading = false;
    }
		
    private bool TryLoadCachedLogo(uint checksum)
    {
        var cache = new PageCache();
        Dongle dongle;
        // Any cache miss returns false, and ViewWillAppear then starts LoadLogoAsync.
        if (!cache.TryGetItem(checksum, out dongle))
            return false;
        
        Dealer dealer;
        if (!cache.TryGetPage(dongle.DealerId, out dealer))
            return false;
        
        if (!dealer.HasLogo)
            return true; // bail early

        byte[] logoBytes;
        if (!cache.TryGetPageBytes(dealer.Id, out logoBytes))
            return false;

        // The bitmap is kept so RestoreViewState can set it again.
        dealerLogo = BitmapFactory.DecodeByteArray(logoBytes, 0, logoBytes.Length);
        return true;
    }
    
    private async Task LoadLogoAsync(uint checksum)
    {
        // Stored in a field so DeInit can cancel this load.
        logoCancellation = new CancellationTokenSource();

        try
        {
            var cache = new PageCache();

            var dongle = await cache.GetItemAsync(checksum, logoCancellation.Token);
            if (dongle != null)
            {
                var dealer = await cache.GetPageAsync(dongle.DealerId, logoCancellation.Token);
                if (dealer != null)
                {
                    if (dealer.HasLogo)
                    {
                        // The logo bytes are requested only when the dealer record says a logo
                        // exists.
                        var logoBytes = await cache.GetPageBytesAsync(dongle.DealerId, logoCancellation.Token);
                        if (logoBytes != null)
                        {
                            dealerLogo = BitmapFactory.DecodeByteArray(logoBytes, 0, logoBytes.Length);
                            DealerLogoImageView.SetImageBitmap(dealerLogo);
                            DealerLogoImageView.Visibility = ViewStates.Visible;
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (System.Net.WebException)
        {
        }
        catch (Exception e)
        {
            // Cancellation and web errors are ignored silently; any other failure is posted to the
            // image view so ShowError runs from that view's queue.
            DealerLogoImageView.Post(() => ShowError(e.Message));
        }
        
        // Cleared so that a later DeInit has nothing left to cancel.
        logoCancellation = null;
    }
}
