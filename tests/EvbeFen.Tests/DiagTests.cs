using System.Linq;
using System;
using EvbeFen.Dtcs;
using Xunit;

public class DiagTests
{
    [Fact]
    public void TroubleCodesSplitTheSystemBandsUnpackAndParse()
    {
        var chassis = new TroubleCode((ushort)16500);
        Assert.Equal((CodePrefix.Chassis, 116u), (chassis.Prefix, chassis.Number));
        var packed = new TroubleCode(0x404205u, 0, 1);
        Assert.Equal((CodePrefix.Chassis, 66u, (byte?)5), (packed.Prefix, packed.Number, packed.Suffix));
        Assert.Equal(CodePrefix.Raw, new TroubleCode(0x123456u, 1, 0).Prefix);
        Assert.Throws<ArgumentOutOfRangeException>(() => new TroubleCode(0x1000000u, 0, 0));
        var parsed = new TroubleCode("P0420");
        Assert.Equal((CodePrefix.Powertrain, 0x420u), (parsed.Prefix, parsed.Number));
        Assert.Throws<ArgumentException>(() => new TroubleCode("p0420"));

        var network = new DiagnosticTroubleCode((ushort)49152);
        Assert.Equal((DiagLevel.Full, 0u), (network.Category, network.Code));
        var withFailure = new DiagnosticTroubleCode(0x401207u, 0, 1);
        Assert.Equal((DiagLevel.Basic, 0x12u, (byte?)7), (withFailure.Category, withFailure.Code, withFailure.FailureType));
        Assert.Equal(DiagLevel.Extended, new DiagnosticTroubleCode("P0123").Category);
        Assert.Throws<ArgumentException>(() => new DiagnosticTroubleCode(1u, 2, 0));
    }

    [Fact]
    public void DescriptionProvidersLookUpTheirOwnAndInheritedCodes()
    {
        var mx5 = new DtcDescProviderEcuMazdaMx5();
        Assert.Equal("Manifold Absolute Pressure/Barometric Pressure Circuit High", mx5.GetValueOrEmpty("P0108"));
        Assert.Equal(string.Empty, mx5.GetValueOrEmpty("P0420"));
        var dit = new DtcDescProviderEcuSubaruDit();
        Assert.Equal(ResourceText.GetString(291983), dit.GetValueOrEmpty(ResourceText.GetString(291977)));
        Assert.Equal(ResourceText.GetString(298842), dit.GetValueOrEmpty(ResourceText.GetString(298852)));
        foreach (Type provider in typeof(DtcDescProviderEcu).Assembly.GetTypes())
            if (provider.Namespace == "EvbeFen.Dtcs" && !provider.IsNested)
                Assert.NotNull(Activator.CreateInstance(provider, true));
    }
}

// Generation B's vehicle tools against the stand-in vehicle interface (.ci/run starts it with its sample
// vehicle, whose engine answers at 7E0/7E8 as the extended profile's ECM).
public class VehicleToolTests
{
    [Fact]
    public async System.Threading.Tasks.Task EcuResetAndIdleLearningRunTheirRoutinesToTheEnd()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        try
        {
            channel.EndSession();
            var tool = new SmartCardSession(channel, new ExtendedProfile());
            tool.Enable();
            await tool.StartAsync();
            await tool.StopAsync();
            tool.Disable();
        }
        finally
        {
            channel.StartSession();
        }
    }

    // The fuel pump tool (its main screen's device) reads the engine's status byte, sets the data source and
    // poll mode to others than it read, and a new session reads them back from the stand-in.
    [Fact]
    public void FuelPumpDataSourceAndPollModeAreSetOnTheEngine()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        try
        {
            channel.EndSession();
            var pump = new StatusReporter(channel, new ExtendedProfile());
            pump.Enable();
            StatusSnapshot read = pump.GetStatus();
            Assert.Contains(read.PrimaryState, new[] { DataSource.Live, DataSource.Logged });
            var source = read.PrimaryState == DataSource.Live ? DataSource.Logged : DataSource.Live;
            var mode = read.SecondaryState == PollMode.Single ? PollMode.Continuous : PollMode.Single;
            pump.SetPrimaryState(source);
            pump.SetSecondaryState(mode);
            for (int i = 0; i < 50 && !pump.GetStatus().Equals(new StatusSnapshot { PrimaryState = source, SecondaryState = mode }); i++)
                System.Threading.Thread.Sleep(100);
            pump.Disable();
            var check = new StatusReporter(channel, new ExtendedProfile());
            check.Enable();
            Assert.Equal((source, mode), (check.GetStatus().PrimaryState, check.GetStatus().SecondaryState));
            check.Disable();
        }
        finally
        {
            channel.StartSession();
        }
    }

    // The fuel pump tool's screens on the device the hub leaves, turned (re-created) and closed: an error the
    // device reports afterwards reaches no closed screen.
    [Theory]
    [InlineData(typeof(FuelPumpMainActivity))]
    [InlineData(typeof(FuelPumpSettingsActivity))]
    public void FuelPumpScreenClosedTakesNoMoreDeviceErrors(Type screenType)
    {
        Android.OS.Looper.PrepareMainLooper();
        if (Android.App.ActivityThread.Current.Application is not MainApplication)
            Android.App.ActivityThread.Current.Bind(new MainApplication(IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
        var app = Android.App.ActivityThread.Current.Application;
        LoggingPreferencesManager.Instance.Settings.IsFirstRun = false;
        EcuConnectStartTests.Launch(app);
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        var device = typeof(LoggingPreferencesManager).BaseType.GetProperty("Device");
        try
        {
            channel.EndSession();
            var pump = new ValueMonitor(channel, new ExtendedProfile());
            device.SetValue(LoggingPreferencesManager.Instance, pump);
            app.StartActivity(new Android.Content.Intent(app, screenType));
            EcuConnectStartTests.RunLoop();
            Android.App.ActivityThread.Current.Top.Recreate();
            EcuConnectStartTests.RunLoop();
            var screen = Android.App.ActivityThread.Current.Top;
            Assert.IsType(screenType, screen);
            screen.Finish();
            EcuConnectStartTests.RunLoop();
            typeof(QueuedWorker).GetMethod("RaiseError", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(pump, new object[] { "no reply" });
            EcuConnectStartTests.RunLoop();
            Assert.IsType<EcuConnectActivity>(Android.App.ActivityThread.Current.Top);
        }
        finally
        {
            device.SetValue(LoggingPreferencesManager.Instance, null);
            EcuConnectStartTests.FinishAll();
            channel.StartSession();
        }
    }
}

public class TractionControlTests
{
    // Traction control (the second screen's handler) reads the brake module's state and switches it
    // off and on again; the stand-in keeps what was written.
    [Fact]
    public void TractionControlIsSwitchedOffAndOnOnTheBrakeModule()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        try
        {
            channel.EndSession();
            foreach (bool on in new[] { false, true })
            {
                var tool = new ProfileSynchronizer(channel, new ExtendedProfile());
                tool.Enable();
                Assert.Equal(!on, tool.IsActive4());
                tool.SetActive(on);
                for (int i = 0; i < 50 && tool.IsActive4() != on; i++)
                    System.Threading.Thread.Sleep(100);
                tool.Disable();
            }
            var check = new ProfileSynchronizer(channel, new ExtendedProfile());
            check.Enable();
            Assert.True(check.IsActive4());
            check.Disable();
        }
        finally
        {
            channel.StartSession();
        }
    }
}

public class TroubleCodeServiceTests
{
    // Generation A's trouble codes on the stand-in's engine (its pending code, the profile reads
    // mode 7), described from the profile's code table and saved in the report; after clearing they are gone.
    [Fact]
    public async System.Threading.Tasks.Task CodesAreReadWithTheirTableThenGoneAfterClearing()
    {
        IEcuSession link = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        link.Reset2();
        try
        {
            var vehicle = new StepWindow();
            var service = new TroubleCodeService(link, vehicle);
            var results = await service.LoadAsync();
            Assert.Equal(TroubleCodeService.LoadStatus.Loaded, results[0].Status);
            Assert.Equal(new[] { (CodePrefix.Powertrain, 0x171u) }, results[0].Dtcs.Select(c => (c.Prefix, c.Number)));
            Assert.NotNull(service.DescribeCode(vehicle.Entries[0], results[0].Dtcs[0]));
            // The trouble code report keeps each module's codes with their descriptions.
            LogFiles.EnsureDirectories(); // as the application host does at start
            LogFiles.WriteDtcsLog(new System.Collections.Generic.Dictionary<string, string>(), service, results);
            var saved = new System.IO.DirectoryInfo(LogFiles.DtcsDirectory).GetFiles().OrderBy(file => file.LastWriteTimeUtc).Last();
            EcuDtc savedCode = DtcsFile.Load(saved.FullName).EcusDtcs.Single().Dtcs.Single();
            Assert.Equal((results[0].Dtcs[0].ToString(), service.DescribeCode(vehicle.Entries[0], results[0].Dtcs[0])), (savedCode.Code, savedCode.Description));
            await service.UnloadAsync(results);
            Assert.Equal(TroubleCodeService.UnloadResult.Unloaded, results[0].Outcome);
            Assert.Empty((await service.LoadAsync())[0].Dtcs);
        }
        finally
        {
            link.Start();
        }
    }
}

public class ObdReadinessTests
{
    // OBD readiness (its screen's handler) polls the engine's monitors: its three continuous monitors and
    // four others are supported, the catalyst's incomplete (the MIL and code count follow the codes, which
    // another test clears).
    [Fact]
    public void ReadinessMonitorsArePolledFromTheEngine()
    {
        Android.OS.Looper.PrepareMainLooper();
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        try
        {
            channel.EndSession();
            var monitor = new StatusMonitor(channel, new ExtendedProfile());
            StatusMonitor.StatusChangedEventArgs status = null;
            monitor.StatusChanged += (sender, e) => status = e;
            monitor.Enable();
            for (int i = 0; i < 50 && status == null; i++)
            {
                System.Threading.Thread.Sleep(100);
                Android.OS.Looper.MainLooper.RunPending();
            }
            monitor.Disable();
            Assert.Equal(status.IsComplete, status.Level > 0);
            var active = StatusMonitor.ItemState.Active;
            Assert.Equal(new[] { active, active, active, StatusMonitor.ItemState.Normal, active, active, active }, status.Items.Select(item => item.Primary));
        }
        finally
        {
            channel.StartSession();
        }
    }
}

public class TransmissionToolTests
{
    // Generation A's transmission tools (the quick tools' session) on the stand-in's transmission: oil
    // temperature history, launch count and warnings from its records; the clutch counters are read and
    // set back to 0; an offset past +-7 is refused before anything is sent. (The stand-in keeps the reset
    // counters while it runs: this needs a fresh one, as .ci/run starts.)
    [Fact]
    public async System.Threading.Tasks.Task TransmissionHistoryWarningsAndClutchCountersAreReadAndTheCountersReset()
    {
        IEcuSession link = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        link.Reset2();
        try
        {
            var tools = new TcmAdaptationService(link, EcuProvider.Create(StringTable.GetString(41215)));
            tools.Start();
            TimingParams history = await tools.ReadEcuInfoAsync();
            Assert.Equal((20, 120, 85, 3600, 600), (history.Min, history.Max, history.Step, history.Window, history.Offset));
            Assert.Equal(12, await tools.ReadFlagAsync());
            FlagSet warnings = await tools.ReadCalibrationAsync();
            Assert.Equal((true, false, true, true, false), (warnings.Flag1, warnings.Flag2, warnings.Flag3, warnings.Flag9, warnings.Flag13));
            RangeValues counters = await tools.ReadVersionAsync();
            Assert.Equal((0, 1, -1, 0), (counters.Start, counters.End, counters.Low, counters.High));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => tools.WriteSegmentAsync(ProtocolCode.Uds, 8));
            await tools.FlashFirmwareAsync();
            counters = await tools.ReadVersionAsync();
            Assert.Equal((0, 0, 0, 0), (counters.Start, counters.End, counters.Low, counters.High));
            tools.Stop();
        }
        finally
        {
            link.Start();
        }
    }
}
