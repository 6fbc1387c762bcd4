using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xunit;

// The app's adapter classes against the stand-in vehicle interface (stubs/VehicleInterface) with its sample
// vehicle; .ci/run starts it and names it in EVBEFEN_ADAPTER, which makes it the Android stand-in's paired adapter.
[Collection("Android device")]
public class AdapterTests
{
    // The stand-in adapter's Bluetooth name (the tests of other parts connect to it by it too).
    internal static string AdapterName()
    {
        string setting = Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER");
        Assert.False(string.IsNullOrEmpty(setting), "EVBEFEN_ADAPTER is not set: run the tests through .ci/run, which starts the stand-in adapter");
        return "LANSAVEX-" + setting.Substring(setting.LastIndexOf(':') + 1);
    }

    // The far end of the bridge: a connection the bridge opened to it.
    class RemoteEnd : Transport2
    {
        readonly TcpClient client;
        public RemoteEnd(TcpClient client) { this.client = client; }
        public override event EventHandler<DataReceivedEventArgs> DataReceived;
        public override bool IsConnected => client.Connected;
        public override void Open() => new System.Threading.Thread(() =>
        {
            var buffer = new byte[4096];
            int count;
            try { while ((count = client.GetStream().Read(buffer)) > 0) DataReceived?.Invoke(this, new DataReceivedEventArgs(buffer.Take(count).ToArray())); }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        public override void Close() => client.Close();
        public override void Write2(byte[] buffer, int offset, int count) => client.GetStream().Write(buffer, offset, count);
    }

    static ApplicationHost host;

    // A generation A screen as its navigation controller shows it, on the connected app.
    static EvbeFen.Android.Viewtiful.NavigationController Show(EvbeFen.Android.Viewtiful.ViewController first)
    {
        var activity = new AndroidX.AppCompat.App.AppCompatActivity();
        activity.SetTheme(host.CurrentTheme.StyleResourceId);
        var navigation = new EvbeFen.Android.Viewtiful.NavigationController(first) { Activity = activity, ApplicationContext = host };
        navigation.InvokeInit();
        navigation.DoLoadView();
        return navigation;
    }

    // Generation B's start on an app bound anew, past its first run, as its launcher opens it.
    static MainApplication StartGenerationB()
    {
        Looper.PrepareMainLooper();
        var app = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(app);
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        EcuConnectStartTests.Launch(app);
        return app;
    }

    static SettingsManager ConnectManager()
    {
        host = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(host);
        var manager = SettingsManager.Instance;
        manager.Transport = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        AdapterName();
        Assert.True(manager.ValidateAsync(null, name => name.StartsWith("USB:"), System.Threading.CancellationToken.None).Result);
        return manager;
    }

    static SecureChannel Connect()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterName()));
        channel.Initialize();
        return channel;
    }

    [Fact]
    public void PairedAdapterIdentifiesItselfAndItsVehicleOverBluetooth()
    {
        var channel = Connect();
        try
        {
            Assert.Equal("2.6.0", channel.GetVersion());
            Assert.Equal("LX26-000417", channel.GetSerialNumber());
            channel.EndSession(); // the interface is authorised
            Assert.True(channel.VerifyPacket(new byte[] { 0x30, 0x7E, 0x7D }, 0x0F));
            var engine = new ChannelTransport(channel, 4095, 0x7E0, 0x7E8);
            engine.Connect();
            Assert.Equal(new[] { "JF1ZD8H61PG000417" }, engine.GetShortStrings());
            Assert.Equal(new[] { "A2WL510N", "22611AR56B" }, engine.GetLongStrings());
            engine.Disconnect();
        }
        finally
        {
            channel.StartSession();
        }
    }

    // Generation A's adapter list names the interface, paired and plugged in, and the links it opens speak to it.
    [Fact]
    public void GenerationAListsTheAdapterAndConnectsToItOverBluetoothAndUsb()
    {
        var connector = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        string[] names = { "BT:" + AdapterName(), "USB:/dev/bus/usb/001/002" };
        Assert.Equal(names.OrderBy(n => n), connector.ListNames().OrderBy(n => n));
        foreach (string name in names)
        {
            IEcuSession session = new SecureChannel(connector.FetchAsync(name).Result);
            session.Reset2();
            try
            {
                Assert.Equal("2.6.0", session.ReadVersion());
                Assert.True(session.IsAlive());
            }
            finally
            {
                session.Start();
                connector.Flush();
            }
        }
    }

    // Generation A's traffic log on the interface (wrapped as its start wraps it): each call of a request to the engine
    // is a line that begins with the time it was made.
    [Fact]
    public void GenerationATrafficLogWritesEachCallAfterItsTime()
    {
        var connector = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        IEcuSession channel = new SecureChannel(connector.FetchAsync("BT:" + AdapterName()).Result);
        channel.Reset2();
        var session = new LoggingEcuSession(channel);
        var log = new System.IO.MemoryStream();
        try
        {
            session.StartLogging(log, true);
            var engine = new SlotStore(session, 500000, (ushort)0x7E0, (ushort)0x7E8);
            engine.Connect();
            Assert.Equal(FaultCode.Fault0, engine.TryExchange(new Request(0x3E, new byte[1]), out _));
            engine.Disconnect();
            session.StopLogging();
            string[] lines = System.Text.Encoding.UTF8.GetString(log.ToArray()).TrimStart('\uFEFF').Split(Environment.NewLine);
            Assert.True(lines.Length > 2);
            Assert.Equal("", lines[^1]);
            Assert.All(lines[..^1], line => Assert.StartsWith(StringTable.GetString(44960), line));
        }
        finally
        {
            channel.Start();
            connector.Flush();
        }
    }

    // Generation B's traffic log likewise (the connection wrapped as its session wraps it).
    [Fact]
    public void GenerationBTrafficLogWritesEachCallAfterItsTime()
    {
        var channel = Connect();
        var connection = new LoggingConnection(channel);
        var log = new System.IO.MemoryStream();
        try
        {
            channel.EndSession();
            connection.BeginLogging(log, true);
            var engine = new ChannelTransport(connection, 4095, 0x7E0, 0x7E8);
            engine.Connect();
            Assert.Equal(new[] { "JF1ZD8H61PG000417" }, engine.GetShortStrings());
            engine.Disconnect();
            connection.EndLogging();
            string[] lines = System.Text.Encoding.UTF8.GetString(log.ToArray()).TrimStart('\uFEFF').Split(Environment.NewLine);
            Assert.True(lines.Length > 2);
            Assert.Equal("", lines[^1]);
            Assert.All(lines[..^1], line => Assert.StartsWith(ResourceText.GetString(31587), line));
        }
        finally
        {
            channel.StartSession();
        }
    }

    // Generation A's device list opens the scanner (Bluetooth on, as here) from its scan item only: home leaves the list.
    [Fact]
    public void GenerationADeviceListOpensNoScannerFromHome()
    {
        Looper.PrepareMainLooper();
        host = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(host);
        SettingsManager.Instance.Transport = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var list = new DeviceListScreen();
        var navigation = Show(list);
        var menu = new Android.Views.MenuBuilder(host);
        list.CreateOptionsMenu(menu);
        list.OptionsItemSelected(menu.Add(0, global::Android.Resource.Id.Home, 0, "home"));
        Assert.Same(list, navigation.TopViewController);
    }

    // The interface's PIN: connecting, generation A's hub finds none and has one set up (the new one
    // entered twice), sets it on the interface and goes on with it stored; then the passcode settings ask
    // for the old one first, and a wrong one is refused. Three wrong ones in a row lock the interface out,
    // which generation B reads as LookupResult in the same order.
    // (The stand-in keeps the PIN while it runs: this needs a fresh one, as .ci/run starts.)
    [Fact]
    public void WrongAdapterPinIsRefusedAndTheRightOneUnlocks()
    {
        var manager = ConnectManager();
        Looper.PrepareMainLooper();
        try
        {
            var navigation = Show(new PinEntryScreen());
            void Until(Func<bool> done)
            {
                for (int wait = 0; !done() && wait < 250; wait++)
                {
                    Looper.MainLooper.RunPending();
                    System.Threading.Thread.Sleep(20);
                }
            }
            void Enter(string pin)
            {
                foreach (char digit in pin)
                    navigation.TopViewController.View.FindViewById<Button>(DrareTo.Resource.Id.pin_key_0 + (digit == '0' ? 0 : digit - '0')).PerformClick();
            }
            Assert.False(manager.IsLinkActive());
            var hub = new MainViewController { AccountId = "USB:/dev/bus/usb/001/002" };
            navigation.PushViewController(hub, false);
            Until(() => navigation.TopViewController is PasscodeSetupScreen);
            navigation.TopViewController.View.FindViewById<Button>(DrareTo.Resource.Id.continue_button).PerformClick();
            Enter("4321");
            Enter("4321");
            Until(() => navigation.TopViewController == hub && hub.View.FindViewById<TextView>(DrareTo.Resource.Id.error_text).Text == StringTable.GetString(88848)); // on to the vehicle
            Assert.False(hub.View.FindViewById<TextView>(DrareTo.Resource.Id.progress_text_2).IsShown); // its failure panel alone
            Assert.True(manager.IsLinkActive());
            Assert.Equal("4321", SettingsManager.Instance.Settings.PasscodeForInterface("USB:/dev/bus/usb/001/002"));
            new PasscodeSettingsScreen("USB:/dev/bus/usb/001/002", navigation).ShowPage(manager.IsLinkActive());
            Enter("1234");
            Assert.Equal(StringTable.GetString(117249), ((PinEntryScreen)navigation.TopViewController).StatusText);
            Assert.Equal(ReadResult.Partial, manager.CheckPasscode("1234"));
            Assert.Equal(ReadResult.Success, manager.CheckPasscode("4321"));
        }
        finally
        {
            manager.Disconnect();
        }
        IFileStore store = Connect();
        try
        {
            Assert.False(store.IsConnected());
            Assert.Equal(LookupResult.Found, store.FindLookup("0000"));
            Assert.Equal(LookupResult.Found, store.FindLookup("0001"));
            Assert.Equal(LookupResult.Ambiguous, store.FindLookup("0002"));
            Assert.Equal(LookupResult.Ambiguous, store.FindLookup("4321"));
        }
        finally
        {
            ((SecureChannel)store).StartSession();
        }
    }

    // Generation B's passcode pages (PasscodeActivity, with the extras its callers hand it) on an interface of their
    // own (a stand-in started for this test, so the PIN it keeps is its own): the details' PIN row (reset mode) sets up a
    // new PIN, entered twice; the unlock page (a refused passcode: the hub, the details) refuses a wrong PIN and stores
    // the right one; the PIN row then asks for the old one before it changes it.
    [Fact]
    public void GenerationBsPasscodePagesSetUpUnlockAndChangeTheInterfacesPin()
    {
        string setting = Environment.GetEnvironmentVariable("EVBEFEN_ADAPTER");
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string stubs = System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/VehicleInterface/");
        var standIn = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", $"{stubs}bin/Debug/net10.0/VehicleInterface.dll {port} {stubs}sample-vehicle.json") { RedirectStandardOutput = true });
        standIn.StandardOutput.ReadLine(); // listening
        standIn.StandardOutput.BaseStream.CopyToAsync(System.IO.Stream.Null);
        Environment.SetEnvironmentVariable("EVBEFEN_ADAPTER", "127.0.0.1:" + port);
        var app = StartGenerationB();
        var manager = LoggingPreferencesManager.Instance;
        var start = ActivityThread.Current.Top;
        string name = manager.ReadNames().First();
        try
        {
            PasscodeActivity page = null;
            void Open(int mode)
            {
                if (mode == 856713 && !manager.HasSession)
                    manager.OpenAsync(name).Wait(); // as the interface details have it
                start.StartActivity(new Intent(start, typeof(PasscodeActivity)).PutExtra(ResourceText.GetString(856774), name).PutExtra(ResourceText.GetString(856756), ResourceText.GetString(mode)));
                EcuConnectStartTests.RunLoop();
                page = Assert.IsType<PasscodeActivity>(ActivityThread.Current.Top);
            }
            string Enter(int tag, string pin)
            {
                // The unlock page first opens the interface off the main thread.
                for (int i = 0; i < 100 && page.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(tag)) == null; i++, EcuConnectStartTests.RunLoop())
                    Looper.MainLooper.WaitForPost(50);
                var entry = (PinEntryFragment)page.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(tag));
                foreach (char digit in pin)
                    ViewsOf(entry.View).OfType<Button>().Single(b => b.Text == digit.ToString()).PerformClick();
                EcuConnectStartTests.RunLoop();
                return entry.Subtitle;
            }
            Open(856713);
            Enter(856643, "1234");
            Enter(856643, "1234");
            Assert.True(page.IsFinishing);
            Assert.Equal("1234", manager.Settings.PasscodeForInterface(name));
            Open(856731);
            ViewsOf(page.SupportFragmentManager.FindFragmentByTag(ResourceText.GetString(856677)).View).OfType<Button>().Single().PerformClick();
            EcuConnectStartTests.RunLoop();
            Assert.Equal(ResourceText.GetString(857017), Enter(857666, "0000"));
            Enter(857666, "1234");
            Assert.True(page.IsFinishing);
            Open(856713);
            Assert.Equal(ResourceText.GetString(856274), Enter(856643, "1234"));
            Enter(856643, "5678");
            Enter(856643, "5678");
            Assert.True(page.IsFinishing);
            Assert.Equal("5678", manager.Settings.PasscodeForInterface(name));
        }
        finally
        {
            if (manager.HasSession)
                manager.Disconnect();
            EcuConnectStartTests.FinishAll();
            Environment.SetEnvironmentVariable("EVBEFEN_ADAPTER", setting);
            standIn.Kill();
        }
    }

    // Generation B's remote bridge (the tester page's row) relays a remote end's adapter requests to the paired
    // interface and back.
    [Fact]
    public void RemoteBridgeRelaysTheAdapterToARemoteEnd()
    {
        AdapterName();
        var remote = new TcpListener(IPAddress.Loopback, 0);
        remote.Start();
        var app = StartGenerationB();
        var start = ActivityThread.Current.Top;
        start.StartActivity(new Intent(start, typeof(TesterModeActivity)));
        while (Looper.MainLooper.RunPending() > 0) { }
        var tester = ActivityThread.Current.Top;
        var rows = tester.FindViewById<ListView>(DrareTo.Resource.Id.listview);
        rows.PerformItemClick(rows.GetChildAt(4), 4, 4);
        while (Looper.MainLooper.RunPending() > 0) { }
        var screen = Assert.IsType<RemoteConnectionActivity>(ActivityThread.Current.Top);
        screen.FindViewById<EditText>(DrareTo.Resource.Id.remote_host).Text = "127.0.0.1";
        screen.FindViewById<EditText>(DrareTo.Resource.Id.remote_port).Text = ((IPEndPoint)remote.LocalEndpoint).Port.ToString();
        var connect = screen.FindViewById<Button>(DrareTo.Resource.Id.remote_connect_button);
        connect.PerformClick();
        var far = new SecureChannel(new RemoteEnd(remote.AcceptTcpClient()));
        try
        {
            far.Initialize();
            Assert.Equal("LX26-000417", far.GetSerialNumber());
        }
        finally
        {
            far.StartSession();
            connect.PerformClick();
            screen.Finish();
            tester.Finish();
            start.Finish();
            while (Looper.MainLooper.RunPending() > 0) { }
            remote.Stop();
        }
    }

    // Generation B's CAN sniffer, from the tester page's row: the page opens the interface over USB and loads the
    // sniffer; after a quiet second on the link (longer than its read timeout) a capture of all frames records some.
    [Fact]
    public void CanSnifferRowCapturesOverUsbAfterTheLinkWasQuiet()
    {
        AdapterName();
        var app = StartGenerationB();
        ActivityThread.Current.Top.StartActivity(new Intent(app, typeof(TesterModeActivity)));
        EcuConnectStartTests.RunLoop();
        var rows = ActivityThread.Current.Top.FindViewById<ListView>(DrareTo.Resource.Id.listview);
        rows.PerformItemClick(rows.GetChildAt(5), 5, 5);
        for (int i = 0; i < 100 && ActivityThread.Current.Top is not CanSnifferActivity; i++, EcuConnectStartTests.RunLoop())
            Looper.MainLooper.WaitForPost(50);
        var sniffer = Assert.IsType<CanSnifferActivity>(ActivityThread.Current.Top);
        int written = 0;
        ((DataLogger)LoggingPreferencesManager.Instance.Device).RecordWritten += (s, e) => written++;
        System.Threading.Thread.Sleep(1500);
        sniffer.FindViewById<EditText>(DrareTo.Resource.Id.CanSnifferRequestId).Text = "000";
        sniffer.FindViewById<EditText>(DrareTo.Resource.Id.CanSnifferResponseId).Text = "000";
        var toggle = sniffer.FindViewById<Button>(DrareTo.Resource.Id.CanSnifferToggle);
        toggle.PerformClick();
        System.Threading.Thread.Sleep(400);
        toggle.PerformClick();
        Assert.True(written > 0);
        EcuConnectStartTests.FinishAll();
    }

    // Generation B's interface details, opened from the settings list as it opens them for the interface picked from
    // the adapter list (its name under 845932), read the interface over USB: its firmware version and counter.
    [Fact]
    public void InterfaceDetailsReadTheInterfacePickedOverUsb()
    {
        AdapterName();
        var app = StartGenerationB();
        var start = ActivityThread.Current.Top;
        start.OnOptionsItemSelected(ActivityThread.Current.OptionsMenu(start).FindItem(DrareTo.Resource.Id.MenuSettings));
        EcuConnectStartTests.RunLoop();
        string name = LoggingPreferencesManager.Instance.ReadNames().Single();
        ActivityThread.Current.Top.StartActivity(new Intent(app, typeof(VehicleInterfaceActivity)).PutExtra(ResourceText.GetString(845932), name));
        EcuConnectStartTests.RunLoop();
        var rows = ActivityThread.Current.Top.FindViewById<ListView>(DrareTo.Resource.Id.listView);
        for (int i = 0; i < 100 && rows.Visibility != Android.Views.ViewStates.Visible; i++, EcuConnectStartTests.RunLoop())
            Looper.MainLooper.WaitForPost(50);
        string Value(int row) => ((TextView)((Android.Views.ViewGroup)rows.GetChildAt(row)).GetChildAt(1)).Text;
        try
        {
            Assert.Equal(name, Value(0));
            Assert.Equal("0", Value(3));
            Assert.Equal("2.6.0", Value(6));
        }
        finally
        {
            EcuConnectStartTests.FinishAll();
        }
    }

    // The CAN sniffer's logger (the handler generation B's tester page loads) records the frames on the bus
    // that its filter lets through (here all of them: the modules' broadcast values), 19 bytes a frame.
    [Fact]
    public void CanSnifferRecordsTheBusFramesItsFilterPasses()
    {
        var channel = Connect();
        string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".can");
        try
        {
            ActivityThread.Current.Bind(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
            var sniffer = (DataLogger)Activatable.Create("Evo_Combo_Map_2_0T_VF57", channel, LoggingPreferencesManager.Instance.Catalog);
            sniffer.RequestId = sniffer.ResponseId = 0;
            int written = 0;
            sniffer.RecordWritten += (s, e) => written++;
            sniffer.StartLogging(path);
            System.Threading.Thread.Sleep(400);
            sniffer.StopLogging();
            byte[] records = System.IO.File.ReadAllBytes(path);
            Assert.True(written > 0);
            Assert.Equal(19 * written, records.Length);
            Assert.Contains(records.Chunk(19), r => r[3] == 0xC0 && r[10] == 2); // engine speed, 2 bytes
        }
        finally
        {
            channel.StartSession();
            System.IO.File.Delete(path);
        }
    }

    // Generation A's state manager connects to the first interface its caller lets through (the USB
    // connect screen asks for the USB permission) over its transport (as the application host gives it),
    // reads the interface's details, names it, hands out the link for the stress test and lets the interface go.
    [Fact]
    public void GenerationAStateManagerConnectsReadsTheInterfaceAndReleasesIt()
    {
        var manager = ConnectManager();
        try
        {
            Assert.True(manager.HasInterface);
            var details = manager.ReadDiagnosticsAsync().Result;
            Assert.True(details.Enabled);
            Assert.Equal("2.6.0", details.Label);
            Assert.Equal("0", details.Token);
            manager.SetVehicleAsync("R2").Wait(); // the interface settings' new name, kept as its label
            Assert.Equal("R2", manager.ReadDiagnosticsAsync().Result.Username);
            Assert.True(manager.CreateVehicleLink() != null);
            Assert.True(manager.IsVehicleReachable());
        }
        finally
        {
            manager.Disconnect();
        }
        Assert.False(manager.HasInterface);
        Assert.False(manager.Transport.IsReady);
    }

    // Generation A's CAN capture (the tester page's, on the interface it connects to) opens FrameLogger under the session
    // table's key; its screen records the bus frames its filter passes (here all of them) and then offers the log to share.
    [Fact]
    public void GenerationACanCaptureRecordsTheBusFramesItsFilterPasses()
    {
        var manager = ConnectManager();
        try
        {
            var navigation = Show(new SettingsPage());
            manager.CreateSession(StringTable.GetString(144235));
            navigation.PushViewController(new PollingScreen(), false);
            var page = navigation.TopViewController.View;
            page.FindViewById<EditText>(DrareTo.Resource.Id.CanTxId).Text = "000";
            page.FindViewById<EditText>(DrareTo.Resource.Id.CanRxId).Text = "000";
            var startStop = page.FindViewById<Button>(DrareTo.Resource.Id.CanStartStop);
            startStop.PerformClick();
            System.Threading.Thread.Sleep(400);
            startStop.PerformClick();
            Assert.True(page.FindViewById<Button>(DrareTo.Resource.Id.CanShare).Enabled);
        }
        finally
        {
            manager.ReleaseSession();
            manager.Disconnect();
        }
    }

    // Generation A's link test page runs the stress test over the connected interface (2250 echoed
    // packets of 8 to 2048 bytes) and shows it passed.
    [Fact]
    public void GenerationALinkTestPassesOverTheConnectedInterface()
    {
        var manager = ConnectManager();
        try
        {
            var navigation = Show(new PageStatusFragment());
            var page = navigation.TopViewController.View;
            page.FindViewById<Button>(DrareTo.Resource.Id.retry_button).PerformClick();
            for (int wait = 0; page.FindViewById(DrareTo.Resource.Id.result_layout).Visibility != Android.Views.ViewStates.Visible && wait < 1200; wait++)
                System.Threading.Thread.Sleep(100);
            Assert.Equal(StringTable.GetString(103371), page.FindViewById<TextView>(DrareTo.Resource.Id.result_text_view).Text);
            Assert.False(manager.NeedsCompatibilityCheck);
        }
        finally
        {
            manager.Disconnect();
        }
    }

    // Generation A's remote bridge relays a remote end's adapter requests to the interface picked from its list.
    [Fact]
    public void GenerationARemoteBridgeRelaysTheAdapterToARemoteEnd()
    {
        Looper.PrepareMainLooper();
        host = new ApplicationHost(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        ActivityThread.Current.Bind(host);
        SettingsManager.Instance.Transport = new DeviceConnector(new Android.App.Activity(), System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".json"));
        string adapter = "BT:" + AdapterName();
        var remote = new TcpListener(IPAddress.Loopback, 0);
        remote.Start();
        var bridge = new ConnectScreen();
        var navigation = Show(bridge);
        bridge.View.FindViewById<EditText>(DrareTo.Resource.Id.bridge_address).Text = "127.0.0.1";
        bridge.View.FindViewById<EditText>(DrareTo.Resource.Id.bridge_port).Text = ((IPEndPoint)remote.LocalEndpoint).Port.ToString();
        var connect = bridge.View.FindViewById<Button>(DrareTo.Resource.Id.primary_button);
        connect.PerformClick();
        var picker = ViewsOf(ActivityThread.Current.TopDialog.Window.DecorView).OfType<ListView>().Single();
        picker.PerformItemClick(null, Array.IndexOf(SettingsManager.Instance.ListItems(), adapter), 0);
        for (int wait = 0; !remote.Pending() && wait < 100; wait++)
        {
            Looper.MainLooper.RunPending();
            System.Threading.Thread.Sleep(20);
        }
        var far = new SecureChannel(new RemoteEnd(remote.AcceptTcpClient()));
        try
        {
            far.Initialize();
            Assert.Equal("2.6.0", far.GetVersion());
        }
        finally
        {
            connect.PerformClick();
            far.StartSession();
            remote.Stop();
        }
    }

    static System.Collections.Generic.IEnumerable<Android.Views.View> ViewsOf(Android.Views.View view)
    {
        yield return view;
        if (view is Android.Views.ViewGroup group)
            for (int i = 0; i < group.ChildCount; i++)
                foreach (var child in ViewsOf(group.GetChildAt(i)))
                    yield return child;
    }
}
