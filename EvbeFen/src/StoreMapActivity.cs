/*
 * Shows customers as markers on a Google map inside a view controller, loads them through a
 * PageCache and lets the user filter them by type code. The MapView is created in
 * CompatActivityOnCreate, and the matching controller callbacks forward the lifecycle events to
 * it. When the map is ready, the nested callback hands it to SetupMap, which either redraws
 * customers already held in memory or starts the first load. Loads run fire-and-forget, share the
 * cancelTokenSource field, toggle the loading HUD and replace every marker on success. Each marker
 * carries its customer id in Tag, so tapping its info window loads that customer's details and
 * pushes a details view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Views;
using EvbeFen.Android.Viewtiful;

internal class StoreMapActivity : HudViewControllerBase
{
    /// <summary>
    /// Created once in Init and handed to GetMapAsync, so the map arrives back at this controller
    /// through SetupMap.
    /// </summary>
    private MapReadyCallback mapReadyCallback;
    private GoogleMap googleMap;
    /// <summary>
    /// Last position reported by the map's my-location layer; null until the first MyLocationChange
    /// event arrives.
    /// </summary>
    private Location location;
    /// <summary>
    /// Set only after a load has drawn its markers, so SetupMap can redraw this set without
    /// fetching it again.
    /// </summary>
    private Dealer[] customers;
    /// <summary>
    /// Null until the first load fetches the type codes, and CreateOptionsMenu suppresses the menu
    /// while it is null, so the filter item only appears once there are choices to show.
    /// </summary>
    private Product2[] customerTypeCodes;
    /// <summary>
    /// Null whenever no load is running, which is why callers use the null-conditional Cancel.
    /// </summary>
    private CancellationTokenSource cancelTokenSource;
    private PageCache pageCache = new PageCache();
    /// <summary>
    /// Index into customerTypeCodes of the active filter; -1 means none, so the choice dialog opens
    /// with no entry checked.
    /// </summary>
    private int selectedCustomerTypeCodeIndex = -1;

    [Bind(Resource.Id.store_map_view)]
    private MapView MapView { get; set; }

    protected override int LayoutId => Resource.Layout.store_map;

    protected override int ToolbarId => Resource.Id.screen_toolbar;

    protected override int OptionsMenuId => Resource.Menu.store_map;

    public override void Init()
    {
        base.Init();

        this.Title = "Customers";
        this.mapReadyCallback = new MapReadyCallback(this);
    }

    public override void ViewDidDisappear(bool animated)
    {
        // Pending loads are cancelled only when this controller leaves the navigation stack, not
        // when a pushed view such as customer details merely covers it.
        if (this.IsMovingFromParentViewController)
        {
            this.cancelTokenSource?.Cancel();
        }

        base.ViewDidDisappear(animated);
    }

    public override void CompatActivityOnCreate(Bundle bundle)
    {
        base.CompatActivityOnCreate(bundle);

        // The MapView needs OnCreate with the same bundle before the map is requested, and the
        // overrides below forward its remaining lifecycle events.
        this.MapView.OnCreate(bundle);
        this.MapView.GetMapAsync(this.mapReadyCallback);
    }

    public override void CompatActivityOnDestroy()
    {
        base.CompatActivityOnDestroy();
        this.MapView.OnDestroy();
    }

    public override void CompatActivityOnSaveInstanceState(Bundle outState)
    {
        base.CompatActivityOnSaveInstanceState(outState);
        this.MapView.OnSaveInstanceState(outState);
    }

    public override void CompatActivityOnStart()
    {
        base.CompatActivityOnStart();
        this.MapView.OnStart();
    }

    public override void CompatActivityOnStop()
    {
        base.CompatActivityOnStop();
        this.MapView.OnStop();
    }

    public override void CompatActivityOnPause()
    {
        base.CompatActivityOnPause();
        this.MapView.OnPause();
    }

    public override void CompatActivityOnResume()
    {
        base.CompatActivityOnResume();
        this.MapView.OnResume();
    }

    public override void DidReceiveMemoryWarning()
    {
        base.DidReceiveMemoryWarning();
        this.MapView.OnLowMemory();
    }

    public override bool CreateOptionsMenu(IMenu menu)
    {
        // Returning false keeps the menu hidden; LoadMenuItemsAsync calls InvalidateOptionsMenu
        // once the type codes arrive, so this runs again and the menu appears.
        if (this.customerTypeCodes == null)
        {
            return false;
        }

        return base.CreateOptionsMenu(menu);
    }

    public override bool OptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.store_map_filter)
        {
            this.ShowChoiceMenu();
            return true;
        }

        return base.OptionsItemSelected(item);
    }

    public void SetupMap(GoogleMap map)
    {
        this.googleMap = map;
        this.googleMap.MyLocationChange += this.OnCurrentLocationChanged;
        this.googleMap.MyLocationButtonClick += this.OnMyLocationButtonClicked;
        this.googleMap.InfoWindowClick += this.OnMapInfoWindowClicked;

        // A recreated map with customers already loaded is redrawn from memory; otherwise the
        // first load fetches the type codes and then every customer.
        if (this.customers != null)
        {
            this.AddCustomerMarkersToMap(this.customers);
        }
        else
        {
            TaskExtensions.Forget(this.LoadMenuItemsAsync());
        }
    }

    private void OnCurrentLocationChanged(object sender, GoogleMap.MyLocationChangeEventArgs args)
    {
        this.location = args.Location;
    }

    private void OnMyLocationButtonClicked(object sender, GoogleMap.MyLocationButtonClickEventArgs args)
    {
        // Before the first location fix, tapping the button does nothing here; after it, the
        // camera zooms to level 10 on the last known position.
        if (this.location != null)
        {
            this.googleMap.AnimateCamera(
                CameraUpdateFactory.NewLatLngZoom(
                    new LatLng(
                        this.location.Latitude,
                        this.location.Longitude),
                    10));
        }
    }

    private void ShowChoiceMenu()
    {
        // The dialog lists descriptions in the same order as customerTypeCodes, so args.Which
        // indexes that array directly: picking the third entry gives Which 2 and loads customers
        // for customerTypeCodes[2].Id.
        var choices = this.customerTypeCodes.Select(choice => choice.Description).ToArray();
        var alertDialogBuilder = new AlertDialog.Builder(this.Activity);
        alertDialogBuilder
            .SetTitle("Customer")
            .SetSingleChoiceItems(
                choices,
                this.selectedCustomerTypeCodeIndex,
                (dialogBox, args) =>
                {
                    ((Dialog)dialogBox).Dismiss();

                    this.selectedCustomerTypeCodeIndex = args.Which;

                    var id = this.customerTypeCodes[this.selectedCustomerTypeCodeIndex].Id;

                    TaskExtensions.Forget(this.LoadMarkersAsync(id));
                })
            .Show();
    }

    private async Task LoadMenuItemsAsync()
    {
        // Each load gets its own source. A filter's load cancels this one through the field before
        // it replaces it.
        this.cancelTokenSource = new CancellationTokenSource();

        try
        {
            this.ShowLoading();

            // Type codes are stored and the menu refreshed before the customer fetch, so the
            // filter is offered even while that longer fetch runs or if it fails.
            this.customerTypeCodes = await this.pageCache.GetAllEntriesAsync(this.cancelTokenSource.Token);
            this.InvalidateOptionsMenu();

            var customers = await this.pageCache.GetAllPagesAsync(this.cancelTokenSource.Token);

            // Markers are drawn before the field is assigned, so a load that throws earlier leaves
            // the previous customer set in place for SetupMap.
            this.AddCustomerMarkersToMap(customers);
            this.customers = customers;
            this.HideHud();
        }
        catch (OperationCanceledException)
        {
            // A cancelled load only hides the HUD, leaving the current markers untouched.
            this.HideHud();
        }
        catch (WebException)
        {
            this.ShowError("Customers has not yet been downloaded/synchronised");
        }
        catch (Exception exception)
        {
            this.ShowError(exception.Message);
        }
        finally
        {
            this.cancelTokenSource = null;
        }
    }

    private async Task LoadMarkersAsync(int customerTypeCodeId)
    {
        // Cancels any running load first, so a slow earlier response cannot redraw the map over a
        // newer filter choice.
        this.cancelTokenSource?.Cancel();
        this.cancelTokenSource = new CancellationTokenSource();

        try
        {
            this.ShowLoading();

            var customers = await this.pageCache.GetPagesAsync(customerTypeCodeId, this.cancelTokenSource.Token);

            this.AddCustomerMarkersToMap(customers);
            this.customers = customers;
            this.HideHud();
        }
        catch (OperationCanceledException)
        {
            this.HideHud();
        }
        catch (WebException)
        {
            this.ShowError("Customers has not yet been downloaded/synchronised");
        }
        catch (Exception exception)
        {
            this.ShowError(exception.Message);
        }
        finally
        {
            this.cancelTokenSource = null;
        }
    }

    private async Task ShowCustomerDetailsAsync(int id)
    {
        this.cancelTokenSource = new CancellationTokenSource();

        try
        {
            this.ShowLoading();

            var customer = await this.pageCache.GetPageAsync(id, this.cancelTokenSource.Token);
            Bitmap logo = null;

            // Logo bytes are fetched only when the customer reports one, and null bytes leave Logo
            // null instead of decoding.
            if (customer.HasLogo)
            {
                var logoBytes = await this.pageCache.GetPageBytesAsync(id, this.cancelTokenSource.Token);
                logo = logoBytes == null ? null : BitmapFactory.DecodeByteArray(logoBytes, 0, logoBytes.Length);
            }

            // The HUD is hidden before the push so it does not stay over the details view.
            this.HideHud();

            var view = new CustomerDetailsView { Customer = customer, Logo = logo };

            this.NavigationController.PushViewController(view, true);
        }
        catch (OperationCanceledException)
        {
            this.HideHud();
        }
        catch (Exception exception)
        {
            this.ShowError(exception.Message);
        }
        finally
        {
            this.cancelTokenSource = null;
        }
    }

    private void AddCustomerMarkersToMap(IEnumerable<Dealer> enumerable)
    {
        // Clearing first makes the map show exactly the given customers; an empty sequence leaves
        // it with no markers.
        this.googleMap.Clear();

        foreach (var customer in enumerable)
        {
            var markerOptions = this.GetMarkerOptions(customer);
            var marker = this.googleMap.AddMarker(markerOptions);

            // The id is read back by OnMapInfoWindowClicked to open that customer's details.
            marker.Tag = customer.Id;
        }
    }

    private MarkerOptions GetMarkerOptions(Dealer customer)
    {
        // Only an exact, case-sensitive match on "DEALER" selects the first icon; every other code
        // gets the second.
        bool isDealer = customer.CustomerTypeCode == "DEALER";

        var markerOptions = new MarkerOptions();
        markerOptions.SetPosition(new LatLng(customer.Address.Latitude, customer.Address.Longitude));
        markerOptions.SetTitle(customer.Name);
        markerOptions.SetSnippet(customer.CustomerType);
        markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(isDealer ? Resource.Id.MenuFlashFiles : Resource.Id.PerfSave));

        return markerOptions;
    }

    private void OnMapInfoWindowClicked(object sender, GoogleMap.InfoWindowClickEventArgs args)
    {
        // Every marker gets an int Tag in AddCustomerMarkersToMap, so the cast recovers the
        // customer id.
        var id = (int)args.Marker.Tag;

        TaskExtensions.Forget(this.ShowCustomerDetailsAsync(id));
    }

    /// <summary>
    /// Derives from Java.Lang.Object so it can be passed where the Maps SDK expects its Java
    /// callback interface; it only forwards the ready map to its owner.
    /// </summary>
    private class MapReadyCallback : Java.Lang.Object, IOnMapReadyCallback
    {
        private readonly StoreMapActivity owner;

        public MapReadyCallback(StoreMapActivity owner)
        {
            this.owner = owner;
        }

        public void OnMapReady(GoogleMap googleMap) => this.owner.SetupMap(googleMap);
    }
}
