using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvbeFen.WebApi.EvbeFenCloud;
using EvbeFen.WebApi.LansavexUpdateDownloader;
using RestSharp;
using Xunit;

// The cloud jobs through the app's own clients, against the stand-in server that .ci/run starts
// (EVBEFEN_SERVER).
public class CloudTests
{
    public CloudTests()
    {
        // As MainApplication does at start.
        WebFileClientBase.Credentials = CredentialCacheBuilder.BuildCredentialCache();
    }

    static string NewEmail() => "driver-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

    static async Task<CloudApiClient> LoggedInAsync(string email = null)
    {
        var api = new CloudApiClient();
        email ??= NewEmail();
        try
        {
            api.AuthToken = await api.CreateAccount("Dee Driver", email, "first-pass");
        }
        catch (ApiException)
        {
            api.AuthToken = await api.Login(email, "first-pass");
        }
        return api;
    }

    [Fact]
    public async Task AccountIsCreatedChangedLoggedOutAndDeleted()
    {
        var api = new CloudApiClient();
        string email = NewEmail();
        Assert.False(string.IsNullOrEmpty(await api.CreateAccount("Dee Driver", email, "first-pass")));
        Assert.Equal("Wrong e-mail or password", (await Assert.ThrowsAsync<ApiException>(() => api.Login(email, "wrong-pass"))).Message);
        await api.UpdatePasswordWithOldPassword(email, "first-pass", "second-pass");
        await Assert.ThrowsAsync<ApiException>(() => api.Login(email, "first-pass"));
        api.AuthToken = await api.Login(email, "second-pass");
        await api.Logout();
        await Assert.ThrowsAsync<UnauthorizedException>(() => api.DeleteAccount(email, "second-pass"));
        api.AuthToken = await api.Login(email, "second-pass");
        await api.DeleteAccount(email, "second-pass");
        await Assert.ThrowsAsync<ApiException>(() => api.Login(email, "second-pass"));
    }

    [Fact]
    public async Task TunersAreListedAndVehicleInfoIsSent()
    {
        var api = await LoggedInAsync();
        Tuner[] tuners = await api.GetTuners();
        Tuner tuner = tuners.Single(t => t.Company == "North Tuning Ltd");
        Assert.True(tuner.CustomTunes);
        var vehicle = new VehicleInfo { Vin = "WVWZZZ1JZXW000001", Make = "Make", Model = "Model", Year = 2015, Ecus = new[] { new EcuInfo { Type = "Engine", CalId = "CAL-0001" } } };
        Assert.True(await api.AddVehicle(tuner.Id, vehicle) > 0);
        await Assert.ThrowsAsync<ApiException>(() => api.AddVehicle(999, vehicle));
    }

    [Fact]
    public async Task LogAndRomFilesAreUploadedWithTheirComments()
    {
        var api = await LoggedInAsync();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "time,rpm\n0,800\n");
        await api.UploadLogFile(1, "log.csv", file, "idle is rough");
        await api.UploadFlashFile(1, "Model", "stock read", "EU", file);
        await api.UploadTuneFile(1, "tune", file, "stage 1 please");
        await Assert.ThrowsAsync<InvalidOperationException>(() => new CloudApiClient().UploadLogFile(1, "log.csv", file, "no account"));
    }

    [Fact]
    public async Task FlashFilesOfTheAccountAreListed()
    {
        var api = await LoggedInAsync("driver@example.com");
        FlashFile flash = (await api.GetFlashFiles()).Single();
        Assert.Equal("Stage 1", flash.Name);
        Assert.Equal(64, flash.Hash.Length);
        Assert.Empty(await (await LoggedInAsync()).GetFlashFiles());
    }

    [Fact]
    public async Task DealersProductsLogosAndDonglesAreFetched()
    {
        var client = new EvbeFen.WebApi.DealerLocator.DealerLocatorClient();
        Assert.Equal(new[] { "Interface", "Stage 1 tune" }, (await client.FetchProductsAsync()).Select(p => p.Title));
        var dealers = await client.FetchDealersAsync();
        Assert.Equal(2, dealers.Length);
        Assert.Equal("1 Park Row\nLeeds\nLS1 5AB\nUnited Kingdom", dealers[0].Address.ToPostalString().Replace("\r", ""));
        Assert.Equal(new[] { 101 }, (await client.FetchDealersAsync(1)).Select(d => d.Id));
        var dongle = await client.FetchDongleAsync(305419896u);
        var dealer = await client.FetchDealerAsync(dongle.DealerId);
        Assert.True(dealer.HasLogo);
        Assert.Equal(0x89, (await client.FetchDocumentAsync(dealer.Id))[0]);
    }

    [Fact]
    public async Task FirmwareAndConnectFilesAreListedAndDownloaded()
    {
        var firmware = new LansavexDownloadClient();
        LansavexVersionInfo[] versions = await firmware.GetVersionsAsync();
        Assert.Equal("1.2", versions.Single(v => v.Type == LansavexVersionInfo.BootType).Version);
        Assert.Equal(2048, (await firmware.DownloadFileAsync(LansavexVersionInfo.MainType, "main")).Length);
        var files = new RemoteFileDownloader();
        var info = (await files.GetFileInfosAsync(ResourceText.GetString(32251))).Single();
        byte[] content = await files.DownloadFileAsync(info.Id);
        Assert.Equal(info.Sha256Hash, Convert.ToHexString(SHA256.HashData(content)).ToLowerInvariant());
    }

    [Fact]
    public async Task EcuDefinitionsAreSyncedIntoTheResourceFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "p8-defs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "Old"));
        File.WriteAllText(Path.Combine(folder, "Old", "stale.xml"), "x");
        var sync = new ContentSynchronizer(folder, "1.0");
        Assert.True(await sync.SyncAsync(default));
        Assert.Equal(new[] { "engine.xml", "gearbox.xml" }, Directory.GetFiles(Path.Combine(folder, "Definitions")).Select(Path.GetFileName).OrderBy(n => n));
        Assert.False(Directory.Exists(Path.Combine(folder, "Old")));
        Assert.False(await sync.SyncAsync(default));
    }

    [Fact]
    public async Task TrackingIsPosted()
    {
        await new TrackingClient().SendTrackingAsync("{\"event\":\"start\"}");
    }

    // The tracking client's requests carry X-HashKey: lower-case hex SHA-256 of the secret, then the body.
    [Fact]
    public void TrackingBodyIsSignedWithSecretThenBody()
    {
        var request = new RestRequest(Method.POST);
        request.AddParameter("application/json", "{\"a\":1}", ParameterType.RequestBody);
        new BodyHashAuthenticator("s3cret").Authenticate(new RestClient(), request);
        string expected = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes("s3cret{\"a\":1}"))).ToLower();
        Assert.Equal(expected, request.Parameters.Single(p => p.Name == "X-HashKey").Value);
        var bodiless = new RestRequest(Method.GET);
        new BodyHashAuthenticator("s3cret").Authenticate(new RestClient(), bodiless);
        Assert.DoesNotContain(bodiless.Parameters, p => p.Name == "X-HashKey");
    }
}

// Generation A's clients against the same server.
public class CloudGenerationATests
{
    public CloudGenerationATests()
    {
        // As ApplicationHost does at start.
        DownloaderBase.Credentials2 = CredentialCacheBuilder.BuildCredentialCache();
    }

    [Fact]
    public async Task AccountIsCreatedChangedLoggedOutAndDeleted()
    {
        var api = new ApiClient3();
        string email = "gen-a-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        Assert.False(string.IsNullOrEmpty(await api.refreshTokenApi("Dee Driver", email, "first-pass", default)));
        Assert.Equal("Wrong e-mail or password", (await Assert.ThrowsAsync<ApiException>(() => api.refreshTokenusingPinApi(email, "wrong-pass", default))).Message);
        await api.ChangePasswordAsync(email, "first-pass", "second-pass", default);
        api.Token = await api.refreshTokenusingPinApi(email, "second-pass", default);
        Assert.Contains(await api.GetTunersAsync(default), t => t.Company == "Harbour Performance");
        await api.cloudRequestApi(default);
        await Assert.ThrowsAsync<ApiServerException>(() => api.logoutApi(email, "second-pass", default));
        api.Token = await api.refreshTokenusingPinApi(email, "second-pass", default);
        await api.logoutApi(email, "second-pass", default);
        await Assert.ThrowsAsync<ApiException>(() => api.refreshTokenusingPinApi(email, "second-pass", default));
    }

    [Fact]
    public async Task LogAndDtcArchivesAreUploadedWithTheirNotes()
    {
        var api = new ApiClient3();
        api.Token = await api.refreshTokenApi("Dee Driver", "gen-a-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", "first-pass", default);
        string archive = Path.GetTempFileName();
        File.WriteAllBytes(archive, new byte[] { 0x50, 0x4B, 5, 6, 0, 0, 0, 0 });
        await api.SendMessageAsync(archive, 1, "misfire at 3000 rpm", "WVWZZZ1JZXW000001", default);
        await api.ImportBatchAsync(archive, 1, "P0301 after the tune", "WVWZZZ1JZXW000001", default);
        await Assert.ThrowsAsync<InvalidOperationException>(() => new ApiClient3().SendMessageAsync(archive, 1, "no account", "x", default));
    }

    // The tuner support screen's typed (or scanned) product code: the code's tuner, then the vehicle sent under it.
    [Fact]
    public async Task VehicleIsSentUnderAProductCode()
    {
        var api = new ApiClient3();
        api.Token = await api.refreshTokenApi("Dee Driver", "gen-a-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com", "first-pass", default);
        ProductCode code = await api.FetchVehicleInfoAsync("NT0001", default);
        Assert.Equal((1, "North Tuning Ltd"), (code.TunerId, code.CompanyName));
        await api.UpdateVehicleInfoAsync("NT0001", new VehicleInfo { Vin = "WVWZZZ1JZXW000001" }, default);
        await Assert.ThrowsAsync<ProductCodeNotFoundException>(() => api.FetchVehicleInfoAsync("XX0000", default));
    }

    [Fact]
    public async Task FlashFilesAreSyncedFromTheCloud()
    {
        var api = new ApiClient3();
        string token;
        try { token = await api.refreshTokenApi("Dee Driver", "driver@example.com", "first-pass", default); }
        catch (ApiException) { token = await api.refreshTokenusingPinApi("driver@example.com", "first-pass", default); }
        string folder = Path.Combine(Path.GetTempPath(), "p8-flash-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "gone.flash"), "no longer on the server");
        var syncer = new FileSyncer(folder, ".flash", token);
        Assert.True(await syncer.SynchronizeAsync());
        string file = Directory.GetFiles(folder).Single();
        Assert.StartsWith("FLASH", File.ReadAllText(file));
        Assert.False(await syncer.SynchronizeAsync());
    }

    [Fact]
    public async Task StoreMapCustomersAndLogosAreFetched()
    {
        var cache = new PageCache();
        Assert.Equal(2, (await cache.GetAllEntriesAsync()).Length);
        Assert.Equal(new[] { 101, 102 }, (await cache.GetAllPagesAsync()).Select(d => d.Id));
        Assert.Equal(new[] { 101 }, (await cache.GetPagesAsync(1)).Select(d => d.Id));
        Assert.Equal("Harbour Performance Bristol", (await cache.GetPageAsync(102)).Name);
        Assert.Equal(101, (await cache.GetItemAsync(305419896u)).DealerId);
        Assert.Equal(0x89, (await cache.GetPageBytesAsync(101))[0]);
    }
}

// Generation B's dealer locator from its start, against the server.
[Collection("Android device")]
public class DealerLocatorStartTests
{
    static Android.Widget.TextView[] Markers(Android.App.Activity activity)
    {
        var map = (Android.Views.ViewGroup)activity.FindViewById(DrareTo.Resource.Id.mapView);
        var rows = (Android.Views.ViewGroup)map.GetChildAt(0);
        return Enumerable.Range(0, rows.ChildCount).Select(i => (Android.Widget.TextView)rows.GetChildAt(i)).ToArray();
    }

    [Fact]
    public void DealersShowOnTheMapAndADealersDetailsOpen()
    {
        Android.OS.Looper.PrepareMainLooper();
        if (Android.App.ActivityThread.Current.Application is not MainApplication)
            Android.App.ActivityThread.Current.Bind(new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
        var app = Android.App.ActivityThread.Current.Application;
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        app.StartActivity(new Android.Content.Intent(app, typeof(EcuConnectActivity)).SetAction(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher));
        EcuConnectStartTests.RunUntil(() => Android.App.ActivityThread.Current.Top is EcuConnectActivity);
        Android.App.ActivityThread.Current.Top.FindViewById<Android.Widget.Button>(DrareTo.Resource.Id.ButtonDealerLocator).PerformClick();
        EcuConnectStartTests.RunUntil(() => Android.App.ActivityThread.Current.Top is DealerLocatorActivity locator && Markers(locator).Length > 0);
        var map = Assert.IsType<DealerLocatorActivity>(Android.App.ActivityThread.Current.Top);
        Assert.Equal(new[] { "North Tuning Leeds: Dealer", "Harbour Performance Bristol: Tuner" }, Markers(map).Select(m => m.Text));
        Markers(map)[0].PerformClick();
        EcuConnectStartTests.RunUntil(() => Android.App.ActivityThread.Current.Top is DealerDetailsActivity);
        Assert.IsType<DealerDetailsActivity>(Android.App.ActivityThread.Current.Top);
        Assert.Equal("North Tuning Leeds", DealerDetailsActivity.CurrentDealer.Name);
        Assert.NotNull(DealerDetailsActivity.DealerLogo);
        while (Android.App.ActivityThread.Current.Top is Android.App.Activity top)
        {
            top.Finish();
            while (Android.OS.Looper.MainLooper.RunPending() > 0) { }
        }
    }
}

// Generation A's store map from its start, against the server.
[Collection("Android device")]
public class StoreMapStartTests
{
    [Fact]
    public void CustomersShowOnTheMapAndACustomersDetailsOpen()
    {
        Android.OS.Looper.PrepareMainLooper();
        var app = new ApplicationHost(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        Android.App.ActivityThread.Current.Bind(app);
        SettingsManager.Instance.Settings.IsFirstRun = false;
        app.StartActivity(new Android.Content.Intent(app, typeof(DrareTo.MainActivity)));
        EcuConnectStartTests.RunUntil(() => Android.App.ActivityThread.Current.Top is DrareTo.MainActivity);
        var start = (DrareTo.MainActivity)Android.App.ActivityThread.Current.Top;
        var navigation = (EvbeFen.Android.Viewtiful.NavigationController)start.ViewController;
        start.FindViewById(DrareTo.Resource.Id.store_map_button).PerformClick();
        Android.Views.ViewGroup Rows() => (Android.Views.ViewGroup)((Android.Views.ViewGroup)start.FindViewById(DrareTo.Resource.Id.store_map_view)).GetChildAt(0);
        EcuConnectStartTests.RunUntil(() => navigation.TopViewController is StoreMapActivity && Rows().ChildCount > 0);
        Assert.Equal(new[] { "North Tuning Leeds: Dealer", "Harbour Performance Bristol: Tuner" },
            Enumerable.Range(0, Rows().ChildCount).Select(i => ((Android.Widget.TextView)Rows().GetChildAt(i)).Text));
        Rows().GetChildAt(1).PerformClick();
        EcuConnectStartTests.RunUntil(() => navigation.TopViewController is CustomerDetailsView);
        var details = Assert.IsType<CustomerDetailsView>(navigation.TopViewController);
        Assert.Equal("Harbour Performance Bristol", details.Customer.Name);
        // Its phone and e-mail rows (no logo: name, type, address, phone, e-mail) send the dial and mail intents, which
        // no app on the device takes: the screen traces them.
        var rows = details.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.item_list);
        rows.PerformItemClick(rows.GetChildAt(3), 3, 3);
        rows.PerformItemClick(rows.GetChildAt(4), 4, 4);
        Assert.Contains("act=android.intent.action.DIAL dat=tel:+44 117 496 0002", TraceLogger.ReadCurrentLog());
        Assert.Contains("act=android.intent.action.SENDTO dat=mailto:", TraceLogger.ReadCurrentLog());
        start.Finish();
        while (Android.OS.Looper.MainLooper.RunPending() > 0) { }
    }
}

// The foreground services the logging screens start while a log is written (LocationLoggerBase: generation A,
// LocationTracker: generation B), started as those start them under their generation's app: each posts its ongoing
// notification on the channel its app makes at start.
[Collection("Android device")]
public class ForegroundServiceTests
{
    static string[] Posted(Action start)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { start(); }
        finally { Console.SetOut(console); }
        return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("[notification]")).ToArray();
    }

    [Fact]
    public void LoggingServicesPostTheirOngoingNotification()
    {
        Android.OS.Looper.PrepareMainLooper();
        var thread = Android.App.ActivityThread.Current;
        thread.Bind(new ApplicationHost(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
        Assert.Equal(new[] { "[notification] DataTalk: Running in background" },
            Posted(() => thread.Application.StartService(new Android.Content.Intent(thread.Application.ApplicationContext, typeof(ForegroundNotificationService)))));
        Assert.True(thread.Application.StopService(new Android.Content.Intent(thread.Application.ApplicationContext, typeof(ForegroundNotificationService))));
        thread.Bind(new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
        Assert.Equal(new[] { "[notification] ResourceText_860975: ResourceText_860954" },
            Posted(() => thread.Application.StartService(new Android.Content.Intent(thread.Application, typeof(SilentForegroundService)))));
        Assert.True(thread.Application.StopService(new Android.Content.Intent(thread.Application, typeof(SilentForegroundService))));
    }
}
