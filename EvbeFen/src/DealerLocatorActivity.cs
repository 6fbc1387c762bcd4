/*
 * Shows dealers as markers on a Google map and lets the user filter them by product or open one
 * dealer's details. The activity passes the map-ready callback to its nested presenter. The
 * presenter forwards lifecycle events to the MapView and owns the fetched products, dealers and
 * the single cancellation source that the three loaders share. When the map is ready, the
 * presenter loads products and then all dealers, or redraws dealers it already holds. Choosing a
 * product reloads dealers for it, and tapping a marker's info window fetches details and logo
 * before opening DealerDetailsActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using EvbeFen.WebApi.DealerLocator;


/// <summary>
/// Dealer locator
/// </summary>
[Activity(Label = "Dealer locator")]
class DealerLocatorActivity : PresenterActivity, IOnMapReadyCallback {
    /// <summary>
    /// OnMapReady casts Presenter to MapPresenter, so this must name MapPresenter or a type derived
    /// from it.
    /// </summary>
    protected override Type PresenterType => typeof(MapPresenter);


    /// <summary>
    /// Called by the maps SDK after GetMapAsync in OnCreateWithState, which passed the activity as
    /// the callback.
    /// </summary>
    public void OnMapReady(GoogleMap googleMap) {
        ((MapPresenter)this.Presenter).ConfigureMap(googleMap);
    }


private class MapPresenter : ActivityHostBase<DealerLocatorActivity> {


    private MapView mapView;
    private GoogleMap googleMap;
    /// <summary>
    /// Null until the map reports its first location fix, so the my-location button does nothing
    /// before then.
    /// </summary>
    private Android.Locations.Location? lastLocation;
    /// <summary>
    /// Null until a dealer load completes; ConfigureMap uses this to choose between fetching and
    /// redrawing.
    /// </summary>
    private EvbeFen.WebApi.DealerLocator.Dealer[]? dealers;
    private Product[]? products;
    /// <summary>
    /// -1 leaves no item checked in the filter dialog until the user picks a product.
    /// </summary>
    private int selectedProductIndex = -1;
    /// <summary>
    /// One source for whichever load is running; each loader sets it back to null in its finally
    /// block, and OnFinalDestroy cancels it.
    /// </summary>
    private CancellationTokenSource? cancellation;


    private readonly DealerLocatorClient client = new DealerLocatorClient();


    protected override void OnCreateWithState(Bundle? savedInstanceState) {
        base.OnCreateWithState(savedInstanceState);

        // The layout must be set before FindViewById can find the map view and toolbar.
        this.Activity.SetContentView(Resource.Layout.dealermap);
        this.mapView = this.Activity.FindViewById<MapView>(Resource.Id.mapView)!;
        this.mapView.GetMapAsync(this.Activity);

        this.Activity.SetActionBar(this.Activity.FindViewById<Toolbar>(Resource.Id.toolbar));

        // MapView needs each activity lifecycle event forwarded, starting with the saved state
        // here.
        this.mapView.OnCreate(savedInstanceState);
    }
    protected override void OnStarted() {
        base.OnStarted();
        this.mapView.OnStart();
    }
    protected override void OnResumed() {
        base.OnResumed();
        this.mapView.OnResume();
    }
    /// <summary>
    /// The pause, stop and destroy handlers forward to the map before calling base, the reverse of
    /// start and resume.
    /// </summary>
    protected override void OnPaused() {
        this.mapView.OnPause();
        base.OnPaused();
    }
    protected override void OnStopped() {
        this.mapView.OnStop();
        base.OnStopped();
    }
    protected override void OnDestroyed() {
        this.mapView.OnDestroy();
        base.OnDestroyed();
    }
    protected override void OnFinalDestroy() {
        this.cancellation?.Cancel();
        base.OnFinalDestroy();
    }
    protected override void OnSaveState(Bundle outState) {
        base.OnSaveState(outState);

        this.mapView.OnSaveInstanceState(outState);
    }
    public override void OnLowMemoryWarning() {
        base.OnLowMemoryWarning();

        this.mapView.OnLowMemory();
    }


    public override bool OnCreateOptionsMenu(IMenu? menu) {
        this.Activity.MenuInflater.Inflate(Resource.Menu.dealer_locator, menu);
        return base.OnCreateOptionsMenu(menu);
    }
    public override bool OnPrepareOptionsMenu(IMenu? menu) {
        // Returning false hides the menu until products arrive; LoadProductsAsync then calls
        // InvalidateOptionsMenu so this runs again, and ShowFilterDialog relies on products being
        // set.
        if (this.products is null)
            return false;

        return base.OnPrepareOptionsMenu(menu);
    }
    public override bool OnOptionsItemSelected(IMenuItem? item) {
        int itemId = item.ItemId;

        if (itemId == Resource.Id.filter) {
            this.ShowFilterDialog();
            return true;
        }
        return base.OnOptionsItemSelected(item);
    }


    public void ConfigureMap(GoogleMap map) {
        this.googleMap = map;

        // Handlers are attached here rather than at creation, because the map object only exists
        // from this point.
        this.googleMap.MyLocationChange      += this.OnMyLocationChange;
        this.googleMap.MyLocationButtonClick += this.OnMyLocationButtonClick;
        this.googleMap.InfoWindowClick       += this.OnInfoWindowClick;

        if (this.dealers is null)
            TaskExtensions.Forget(this.LoadProductsAsync());
        else
            this.DrawDealerMarkers(this.dealers);
    }


    /// <summary>
    /// Filter UI
    /// </summary>
    private void ShowFilterDialog() {
        // Descriptions stay in products order, so the index the dialog reports can be used
        // directly on products.
        var items = this.products!.Select(i => i.Description).ToArray();

        new AlertDialog.Builder(this.Activity)
            .SetTitle(ResourceText.GetString(858724))
            .SetSingleChoiceItems(items, this.selectedProductIndex, this.OnFilterItemSelected)
            .Show();
    }


    /// <summary>
    /// Event handler for SingleChoiceItems in ShowFilterDialog
    /// </summary>
    private void OnFilterItemSelected(object? sender, DialogClickEventArgs args) {
        ((AlertDialog)sender!).Dismiss();

        // Kept so the dialog reopens with this product checked; for example, picking the third
        // entry stores 2 and loads dealers for products[2].Id.
        this.selectedProductIndex = args.Which;
        int productId = this.products![this.selectedProductIndex].Id;

        TaskExtensions.Forget(this.LoadDealersAsync(productId));
    }


    /// <summary>
    /// Async function to get products and dealerlocations and refresh map UI
    /// </summary>
    private async Task LoadProductsAsync() {
        try {
            // Products load first so the filter menu can appear, then dealers are fetched without
            // a product filter.
            this.cancellation = new CancellationTokenSource();

            this.Activity.ShowProgress(null, -1);
            var products = await this.client.FetchProductsAsync(this.cancellation.Token);

            this.products = products;
            this.Activity.InvalidateOptionsMenu();

            var dealers = await this.client.FetchDealersAsync(this.cancellation.Token);

            this.dealers = dealers;
            this.DrawDealerMarkers(dealers);
            this.Activity.HideProgress();
        } catch (OperationCanceledException) {
            this.Activity.HideProgress();
        } catch (WebException) {
            this.Activity.ShowErrorMessage(ResourceText.GetString(858698));
        } catch (Exception err) {
            this.Activity.ShowErrorMessage(err.Message);
        } finally {
            this.cancellation = null;
        }
    }
    /// <summary>
    /// Async function to get dealerlocations and refresh map UI
    /// </summary>
    private async Task LoadDealersAsync(int productId) {
        try {
            // Cancels any load still holding the shared source so its await ends with
            // OperationCanceledException instead of drawing older results.
            this.cancellation?.Cancel();
            this.cancellation = new CancellationTokenSource();

            this.Activity.ShowProgress(null, -1);
            var dealers = await this.client.FetchDealersAsync(productId, this.cancellation.Token);

            this.dealers = dealers;
            this.DrawDealerMarkers(dealers);
            this.Activity.HideProgress();
        } catch (OperationCanceledException) {
            this.Activity.HideProgress();
        } catch (WebException) {
            this.Activity.ShowErrorMessage(ResourceText.GetString(858628));
        } catch (Exception err) {
            this.Activity.ShowErrorMessage(err.Message);
        } finally {
            this.cancellation = null;
        }
    }
    /// <summary>
    /// Function to get details of dealer and display them
    /// </summary>
    private async Task LoadDealerDetailsAsync(int dealerId) {
        try {
            this.cancellation = new CancellationTokenSource();

            this.Activity.ShowProgress(null, -1);

            var dealer = await this.client.FetchDealerAsync(dealerId, this.cancellation.Token);

            Bitmap? logoToPass = null;
            // The logo is fetched only when the dealer has one; if no bytes come back, no bitmap
            // is passed.
            if (dealer.HasLogo) {
                var logoBytes = await this.client.FetchDocumentAsync(dealerId, this.cancellation.Token);
                logoToPass    = logoBytes != null ? BitmapFactory.DecodeByteArray(logoBytes, 0, logoBytes.Length) : null;
            }

            this.Activity.HideProgress();

            // The dealer and logo reach the details screen through static properties, so they are
            // set before the activity starts.
            DealerDetailsActivity.CurrentDealer = dealer;
            DealerDetailsActivity.DealerLogo    = logoToPass;
            this.Activity.StartActivityOnce(typeof(DealerDetailsActivity));
        } catch (OperationCanceledException) {
            this.Activity.HideProgress();
        } catch (Exception err) {
            this.Activity.ShowErrorMessage(err.Message);
        } finally {
            this.cancellation = null;
        }
    }


    /// <summary>
    /// Draw the dealer markers on the map
    /// </summary>
    private void DrawDealerMarkers(IEnumerable<EvbeFen.WebApi.DealerLocator.Dealer> dealers) {
        // Clear removes the previous markers, so each filter result replaces the map's contents.
        this.googleMap.Clear();

        foreach (var d in dealers) {
            var marker = MarkerOptions(d);
            // The dealer Id is stored in the marker Tag so OnInfoWindowClick can find the dealer
            // again.
            this.googleMap.AddMarker(marker).Tag = d.Id;
        }
    }
    /// <summary>
    /// Convert a dealer to a map marker
    /// </summary>
    private MarkerOptions MarkerOptions(EvbeFen.WebApi.DealerLocator.Dealer dealer) {
        // Dealers with type code "PR" get a black pin and all others a red one; CustomerType
        // becomes the info-window snippet.
        var isPremie = dealer.CustomerTypeCode == "PR";

        var markerOptions = new MarkerOptions();
        markerOptions.SetPosition(new LatLng(dealer.Address.Latitude, dealer.Address.Longitude));
        markerOptions.SetTitle(dealer.Name);
        markerOptions.SetSnippet(dealer.CustomerType);
        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(isPremie ? Resource.Drawable.pin_black : Resource.Drawable.pin_red));

        return markerOptions;
    }


    /// <summary>
    /// Event handler for MyLocationChange of googleMap
    /// </summary>
    private void OnMyLocationChange(object? sender, GoogleMap.MyLocationChangeEventArgs args) {
        this.lastLocation = args.Location;
    }
    /// <summary>
    /// Event handler for MyLocationButtonClick of googleMap
    /// </summary>
    private void OnMyLocationButtonClick(object? sender, GoogleMap.MyLocationButtonClickEventArgs args) {
        // With a known fix, the camera animates to it at zoom level 10.
        if (this.lastLocation != null)
            this.googleMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(this.lastLocation.Latitude, this.lastLocation.Longitude), 10));
    }
    /// <summary>
    /// Event handler for InfoWindowClick of googleMap
    /// </summary>
    private void OnInfoWindowClick(object? sender, GoogleMap.InfoWindowClickEventArgs args) {
        // Unboxes the int Id that DrawDealerMarkers stored in the Tag.
        var dealerId = (int)args.Marker.Tag;

        TaskExtensions.Forget(this.LoadDealerDetailsAsync(dealerId));
    }
}
}
