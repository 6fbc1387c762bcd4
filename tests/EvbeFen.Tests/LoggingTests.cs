using System.Linq;
using System.IO;
using System.Collections.Generic;
using EvbeFen;
using EvbeFen.Logging;
using EvbeFen.Units;
using EvbeFen.XmlFiles;
using Xunit;
using static EcuConnectStartTests;

[CollectionDefinition("LoggingFiles", DisableParallelization = true)]
public class LoggingFilesCollection { }

[Collection("LoggingFiles")]
public class LoggingTests
{
    [Fact]
    public void AnalogParamScalesRawBytesBothWaysAndCloneKeepsItsOwnScaling()
    {
        var param = new AnalogLogParam { Name = "Boost", DataType = DataType.Int16,
            Scaling = new AnalogScaling { UnitName = "bar", Multiplier = 0.01f, Offset = -1, Decimals = 2 } };
        Assert.Equal(2.0f, param.ScaleFromRawValue(new byte[] { 0, 0x01, 0x2C }, 1, Endian.Big), 3);
        Assert.Equal(2.0f, param.ScaleFromRawValue(new byte[] { 0x2C, 0x01 }, 0, Endian.Little), 3);
        Assert.Equal(new byte[] { 0x01, 0x2C }, param.ScaleToRawValue(2.0f, Endian.Big));
        Assert.Equal("2.00", param.GetCsvString(2.0f));
        Assert.Equal("Boost (bar)", param.CsvHeaderString);
        var clone = (AnalogLogParam)param.Clone();
        clone.Scaling.UnitName = "psi";
        Assert.Equal("bar", param.DisplayUnitString);
    }

    [Fact]
    public void DigitalParamValueIsTheIndexOfTheMaskedState()
    {
        var param = new DigitalLogParam { DataType = DataType.UInt8, Mask = 0x0C,
            States = new[] { new DigitalState { Value = 0, Name = "Off" }, new DigitalState { Value = 0x08, Name = "On" } } };
        Assert.Equal(1f, param.ScaleFromRawValue(new byte[] { 0xF9 }, 0, Endian.Big));
        Assert.True(float.IsNaN(param.ScaleFromRawValue(new byte[] { 0x04 }, 0, Endian.Big)));
        Assert.Equal("On", param.GetDisplayString(1f));
        Assert.Equal(new byte[] { 0x08 }, param.ScaleToRawValue(1f, Endian.Big));
    }

    [Fact]
    public void UnitConvertersRescaleTheScalingOfAClone()
    {
        var temp = new AnalogLogParam { DataType = DataType.UInt8, Scaling = new AnalogScaling { UnitName = "°C", Multiplier = 1, Offset = -40 } };
        var settings = new UnitSettings { TemperatureUnit = Unit.Farenheit, PressureUnit = Unit.Psi };
        var fahrenheit = (AnalogLogParam)UnitSettingsConverter.ApplyUnitSettings(temp, settings);
        Assert.Equal(212f, fahrenheit.ScaleFromRawValue(new byte[] { 140 }, 0, Endian.Big), 3);
        Assert.Equal("degF", fahrenheit.DisplayUnitString);
        Assert.Equal("°C", temp.DisplayUnitString);

        var boost = new AnalogLogParam { DataType = DataType.UInt8, Scaling = new AnalogScaling { UnitName = "bar ", Multiplier = 0.1f, Decimals = 2 } };
        var psi = (AnalogLogParam)UnitConverter.ConvertLogParam(boost, settings);
        Assert.Equal(14.503774f, psi.ScaleFromRawValue(new byte[] { 10 }, 0, Endian.Big), 3);
        Assert.Equal(1, psi.Scaling.Decimals);
        Assert.Same(psi, UnitConverter.ConvertLogParam(psi, settings));
    }

    [Fact]
    public void CsvReaderReadsWhatCsvWriterWrote()
    {
        var stream = new MemoryStream();
        using (var writer = new CsvWriter(stream))
        {
            writer.WriteMetadata(new Dictionary<string, string> { ["Vehicle"] = "Demo", ["Encoding"] = "UTF-8" });
            writer.WriteRow(new[] { "Time", "Boost (bar)" });
            writer.WriteRow(new[] { "0.00", "1,5" });
        }
        using var reader = new CsvReader(new MemoryStream(stream.ToArray()));
        Assert.Equal("Demo", reader.Metadata["Vehicle"]);
        Assert.Equal(new[] { "Time", "Boost (bar)" }, reader.Headers);
        Assert.Equal(new[] { "0.00", "1&comma;5" }, reader.ReadRow());
        Assert.Null(reader.ReadRow());
    }

    // A row whose first field is empty keeps its separator, in the logger's CSV and in the log export's table (its line end is a hidden string).
    [Fact]
    public void RowWithAnEmptyFirstFieldKeepsItsSeparator()
    {
        var stream = new MemoryStream();
        using (var writer = new CsvWriter(stream))
            writer.WriteRow(new[] { "", "800" });
        var table = new MemoryStream();
        using (var writer = new TableWriter(table))
            writer.WriteRow(new[] { "", "800" });
        Assert.Equal(",800", System.Text.Encoding.UTF8.GetString(stream.ToArray()).Trim());
        Assert.StartsWith(",800", System.Text.Encoding.UTF8.GetString(table.ToArray()));
    }

    [Fact]
    public void DashboardFileRoundTripsWidgetsAndRejectsNewerVersions()
    {
        var gauge = new XmlDashboardGaugeInstrument { X = 5, Min = 0, Max = 2,
            ParamRef = new XmlLogParamRef { Name = "Boost", DisplayUnitString = "bar", EcuType = EcuType.Tcm } };
        var file = new XmlDashboardFile { Name = "Main", BackgroundMode = XmlDashboardBackgroundMode.ForEachPage,
            Pages = new[] { new XmlDashboardPage { Widgets = new XmlDashboardWidget[] { gauge, new XmlDashboardAddMarkButtonWidget() } } } };
        string path = Path.GetTempFileName();
        file.Save(path);
        var loaded = XmlDashboardFile.Load(path);
        var widgets = loaded.Pages[0].Widgets;
        var loadedGauge = Assert.IsType<XmlDashboardGaugeInstrument>(widgets[0]);
        Assert.Equal(2f, loadedGauge.Max);
        Assert.True(loadedGauge.ParamRef.MatchesLogParam(new AnalogLogParam { Name = "Boost", EcuType = EcuType.Tcm, Scaling = new AnalogScaling { UnitName = "bar" } }));
        Assert.IsType<XmlDashboardAddMarkButtonWidget>(widgets[1]);
        Assert.Equal(XmlDashboardBackgroundMode.ForEachPage, loaded.BackgroundMode);
        File.WriteAllText(path, File.ReadAllText(path).Replace("<Version>1</Version>", "<Version>2</Version>"));
        Assert.Throws<FileLoadException>(() => XmlDashboardFile.Load(path));
        File.Delete(path);
    }

    [Fact]
    public void GenerationADashboardReadsTheFileGenerationBWrote()
    {
        var gauge = new XmlDashboardGaugeInstrument { Max = 2, ParamRef = new XmlLogParamRef { Name = "Boost" } };
        gauge.ThresholdHigh.Value = 1.5f;
        gauge.ThresholdHigh.Type = EvbeFen.Dashboards.DashboardThresholdType.WarmingUp;
        var chart = new XmlDashboardChartInstrument { Channels = new[] { new XmlDashboardChartInstrumentChannel { ParamRef = new XmlLogParamRef { Name = "Rpm" }, Color = "FF0000" } } };
        var file = new XmlDashboardFile { Name = "Main", ScreenOrientation = XmlDashboardOrientation.Landscape, BackgroundMode = XmlDashboardBackgroundMode.ForEachPage,
            Pages = new[] { new XmlDashboardPage { Widgets = new XmlDashboardWidget[] { gauge, new XmlDashboardBarInstrument { ShowPeak = true }, chart, new XmlDashboardAddMarkButtonWidget() } } } };
        file.Colors.Alarm = "00FF00";
        var stream = new MemoryStream();
        new System.Xml.Serialization.XmlSerializer(typeof(XmlDashboardFile)).Serialize(stream, file);
        stream.Position = 0;

        var loaded = DashboardFile.LoadFromStream(stream);
        var widgets = loaded.Pages[0].Widgets;
        var loadedGauge = Assert.IsType<GaugeInstrument>(widgets[0]);
        Assert.Equal("Boost", loadedGauge.ParamRef.Name);
        Assert.Equal(EvbeFen.Dashboards.DashboardThresholdType.WarmingUp, loadedGauge.ThresholdHigh.Type);
        Assert.True(Assert.IsType<DashboardBarInstrument>(widgets[1]).ShowPeak);
        Assert.Equal("Rpm", Assert.IsType<DashboardChartInstrument>(widgets[2]).Parameters[0].Name);
        Assert.IsType<DashboardAddMarkButtonWidget>(widgets[3]);
        Assert.Equal((XmlDashboardOrientation.Landscape, XmlDashboardBackgroundMode.ForEachPage, "00FF00"), (loaded.ScreenOrientation, loaded.BackgroundMode, loaded.Colors.Alarm));
    }

    [Fact]
    public void PerfAndLoggingPreferenceFilesRoundTrip()
    {
        string path = Path.GetTempFileName();
        var perf = new XmlPerfFile { Comment = "run 1", Properties = new Dictionary<string, string> { ["Vehicle"] = "Demo" } };
        perf.Results.Time0To100kph = 5300;
        perf.Save(path);
        var loadedPerf = XmlPerfFile.Load(path);
        Assert.Equal("Demo", loadedPerf.Properties["Vehicle"]);
        Assert.Equal(5300, loadedPerf.Results.Time0To100kph);

        var boost = new AnalogLogParam { Name = "Boost", EcuType = EcuType.Ecm, ReadMethod = "m", Scaling = new AnalogScaling { UnitName = "bar" } };
        new XmlLoggingPreferencesFile { SelectedEcuTypes = new[] { EcuType.Ecm, EcuType.Tcm }, LogParamsRefs = new[] { new XmlLogParamRef(boost) } }.Save(path);
        var prefs = XmlLoggingPreferencesFile.Load(path);
        Assert.Equal(new[] { EcuType.Ecm, EcuType.Tcm }, prefs.SelectedEcuTypes);
        Assert.True(prefs.LogParamsRefs[0].MatchesLogParam(boost));
        File.Delete(path);
    }

    [Fact]
    public void LogParamDefinitionsLoadFromTheAssetsAndDropParamsWithoutAddress()
    {
        string root = Path.Combine(Path.GetTempPath(), "evbefen-assets-" + System.Guid.NewGuid().ToString("N"));
        string assets = Android.Content.Res.AssetManager.Directory;
        Android.Content.Res.AssetManager.Directory = root;
        Directory.CreateDirectory(Path.Combine(root, XmlPaths.GetXmlLogParamsDirectory()));
        File.WriteAllText(Path.Combine(root, XmlPaths.GetXmlLogParamsDirectory(), "ecm.xml"),
            "<LogParams><XmlLogParams>" +
            "<XmlAnalogLogParam><Name>Boost</Name><ReadMethod>m</ReadMethod><ReadAddress>0x00FF10</ReadAddress><DataType>UInt16</DataType>" +
            "<Scaling><UnitName>bar</UnitName><Offset>-1</Offset><Multiplier>0.01</Multiplier></Scaling></XmlAnalogLogParam>" +
            "<XmlDigitalLogParam><Name>Fan</Name><ReadAddress>0</ReadAddress><Mask>0x000001</Mask></XmlDigitalLogParam>" +
            "<XmlDigitalLogParam><Name>Lamp</Name><ReadAddress>16</ReadAddress><Mask>0x000080</Mask></XmlDigitalLogParam>" +
            "</XmlLogParams></LogParams>");
        AppHost.Initialize(new Android.App.Application());

        var file = XmlLogParamsFile.Load("ecm.xml");
        var merged = XmlLogParamsFile.Merge(file, file);
        Assert.Equal(6, merged.XmlLogParams.Length);
        var logParams = file.ToLogParams(EcuType.Tcm, "cal");
        Assert.Equal(new[] { "Boost", "Lamp" }, System.Array.ConvertAll(logParams, p => p.Name));
        var boost = Assert.IsType<AnalogLogParam>(logParams[0]);
        Assert.Equal((0xFF10u, EcuType.Tcm, 2, "bar"), (boost.ReadAddress, boost.EcuType, boost.DataSize, boost.DisplayUnitString));
        Assert.Equal(0x80u, Assert.IsType<DigitalLogParam>(logParams[1]).Mask);
        Assert.Throws<System.Exception>(() => XmlLogParamsFile.Load("missing.xml"));
        Android.Content.Res.AssetManager.Directory = assets;
        Directory.Delete(root, true);
    }

    [Fact]
    public void DefaultDashboardGaugesRpmAndBoostACopyDropsItsParametersAndAnImportRescalesIt()
    {
        Dispatcher.Initialize(new Android.App.Application());
        var rpm = new AnalogLogParam { Name = "Rpm", Scaling = new AnalogScaling { UnitName = "rpm" } };
        var boost = new AnalogLogParam { Name = "Boost Pressure", Scaling = new AnalogScaling { UnitName = "bar" } };
        string dir = DashboardFileStore.CreateDashboard(600, 1000, 60, "Main", XmlDashboardOrientation.Portrait, "car", new LogParam[] { boost, rpm });
        var widgets = DashboardFileStore.LoadDashboardFile(dir).Pages[0].Widgets;
        Assert.Equal(new[] { "Rpm", "Boost Pressure" }, new[] { ((XmlDashboardGaugeInstrument)widgets[0]).ParamRef.Name, ((XmlDashboardGaugeInstrument)widgets[1]).ParamRef.Name });
        Assert.IsType<XmlDashboardStartStopButtonWidget>(widgets[2]);
        // A copy for another vehicle drops the parameters the gauges name (they are this vehicle's) and keeps the rest.
        var copy = DashboardFileStore.LoadDashboardFile(DashboardFileStore.CopyDashboardForVehicle(dir, "other"));
        Assert.Equal(("other", null, "Rpm"), (copy.VehicleId, ((XmlDashboardGaugeInstrument)copy.Pages[0].Widgets[0]).ParamRef, ((XmlDashboardGaugeInstrument)widgets[0]).ParamRef.Name));
        Assert.IsType<XmlDashboardStartStopButtonWidget>(copy.Pages[0].Widgets[2]);

        string zip = Path.GetTempFileName();
        File.Delete(zip);
        DashboardFileStore.ZipDirectory(dir, zip);
        string imported = Path.Combine(DashboardFileStore.DashboardRoot, DashboardFileStore.ReadZippedDashboard(zip, 1200, 2000));
        var scaled = DashboardFileStore.LoadDashboardFile(imported);
        Assert.Equal((1200, 2000), (scaled.ScreenWidth, scaled.ScreenHeight));
        Assert.Equal(widgets[0].Width * 2, scaled.Pages[0].Widgets[0].Width);
        foreach (string dashboard in DashboardFileStore.GetDashboardDirectories())
            if (DashboardFileStore.LoadDashboardFile(dashboard).VehicleId is "car" or "other")
                DashboardFileStore.DeleteDirectory(dashboard);
        File.Delete(zip);
    }

    [Fact]
    public void DashboardMadeWithTheAppsButtonSizeImportsOnASlightlyLargerScreen()
    {
        Dispatcher.Initialize(new Android.App.Application());
        // The app's dashboards have 30-unit cells, so their buttons are 90 wide; ten percent more screen makes them 99.
        string dir = DashboardFileStore.CreateDashboard(600, 1000, DashboardActivity.RequestCode, "Main", XmlDashboardOrientation.Portrait, "small", new LogParam[0]);
        string zip = Path.GetTempFileName();
        File.Delete(zip);
        DashboardFileStore.ZipDirectory(dir, zip);
        string imported = Path.Combine(DashboardFileStore.DashboardRoot, DashboardFileStore.ReadZippedDashboard(zip, 660, 1100));
        Assert.Equal(99, DashboardFileStore.LoadDashboardFile(imported).Pages[0].Widgets[2].Width);
        foreach (string dashboard in DashboardFileStore.GetDashboardDirectories())
            if (DashboardFileStore.LoadDashboardFile(dashboard).VehicleId == "small")
                DashboardFileStore.DeleteDirectory(dashboard);
        File.Delete(zip);
    }

    [Fact]
    public void TraceLogOfThePreviousRunIsKeptBesideTheCurrentOne()
    {
        Dispatcher.Initialize(new Android.App.Application());
        int listeners = System.Diagnostics.Trace.Listeners.Count;
        LogFile.InitializeLogging();
        System.Diagnostics.Trace.TraceInformation("first run");
        LogFile.InitializeLogging();
        System.Diagnostics.Trace.TraceInformation("second run");
        Assert.StartsWith(Dispatcher.RootDirectory, LogFile.GetCurrentLogPath());
        Assert.Contains("first run", LogFile.ReadPreviousLog());
        Assert.Contains("second run", LogFile.ReadCurrentLog());
        Assert.DoesNotContain("first run", LogFile.ReadCurrentLog());
        while (System.Diagnostics.Trace.Listeners.Count > listeners)
            System.Diagnostics.Trace.Listeners.RemoveAt(listeners);
    }

    [Fact]
    public void ColourSavedByThePickerReadsBackInBothGenerations()
    {
        var color = new Android.Graphics.Color(0x12, 0x34, 0x56, 0x80);
        string saved = DashboardColors2.FormatColor(color);
        Assert.Equal(color.ToArgb(), DashboardColors2.ParseColor(saved, Android.Graphics.Color.Black).ToArgb());
        Assert.Equal(color.ToArgb(), HexColorConverter.FromHex(saved, Android.Graphics.Color.Black).ToArgb());
        Assert.Throws<System.ArgumentException>(() => DashboardColors2.ParseColor("12345", Android.Graphics.Color.Black));
    }

    // A log profile (generation A) applies at once only when the vehicle logs each parameter it names, by ECU, name and unit.
    [Fact]
    public void LogProfileIsValidOnlyWhenTheVehicleLogsEachOfItsParameters()
    {
        var boost = new AnalogLogParam { Name = "Boost", EcuType = EcuType.Ecm, Scaling = new AnalogScaling { UnitName = "bar" } };
        var validator = new ParamValidator(new LogParam[] { boost });
        string path = Path.GetTempFileName();
        var profile = new LogProfile { Name = "Track" };
        profile.ParamRefs.Add(new ParamRef { Name = "Boost", Unit = "bar", EcuType = EcuType.Ecm });
        profile.Save(path);
        Assert.True(validator.ValidateFile(path));
        profile.ParamRefs.Add(new ParamRef { Name = "Boost", Unit = "psi", EcuType = EcuType.Ecm });
        profile.Save(path);
        Assert.Equal("Track", LogProfile.Load(path).Name);
        Assert.False(validator.ValidateFile(path));
        File.Delete(path);
    }

    class ObdEcu : ProtocolHandler2
    {
        byte[] request;
        public ObdEcu() : base(null) { }
        public override bool IsConnected => true;
        public override void Connect() { }
        public override void Disconnect() { }
        protected override bool CheckResponse(byte[] frame) { request = frame; return true; }
        // Mode 1 answers: PIDs 0x01-0x20 support only 0x0C and 0x0D; PID 0x1D has no sensor bank.
        protected override byte[] ReadFrame(int timeout) =>
            request[1] == 0x00 ? new byte[] { 0x41, 0x00, 0x00, 0x18, 0x00, 0x00 } : new byte[] { 0x41, request[1], 0x00 };
    }

    [Fact]
    public void ObdPidFilterExcludesThePidsTheEcuDoesNotSupport()
    {
        LogParam Pid(uint pid) => new AnalogLogParam { ReadMethod = ErrorMessages.Message512, ReadAddress = pid, Scaling = new AnalogScaling() };
        var rpm = Pid(0x0C);
        var speed = Pid(0x0D);
        var fuel = Pid(0x2F);
        var other = new AnalogLogParam { ReadMethod = "other", ReadAddress = 0x2F, Scaling = new AnalogScaling() };
        var excluded = LogParamFilterBase.Create("LogParamDetectorObdPid").Apply(new[] { rpm, speed, fuel, other }, new ObdEcu());
        Assert.Equal(new[] { fuel }, excluded);
    }
}

// Generation B's CSV logger (GpsCsvLogger on DataLogger2) against the stand-in vehicle interface (.ci/run starts it
// with its sample vehicle, whose engine speed swings between 3200 and 12800 raw, a quarter rpm each, at DID F40C).
public class LoggingOverAdapterTests
{
    class Engine : EcuDefinition
    {
        public override string DisplayName => "";
        public override string ShortName => "";
        public override EcuType EcuType => EcuType.Ecm;
        public override string FamilyName => "";
        public override bool RequiresSeedKey => false;
        public override bool SupportsFlash => false;
        public override bool SupportsDataRead => true;
        public override TransferOptions MemoryLayout { get; } = new TransferOptions { Timeout = 0x7E0, MaxSize = 0x7E8 };
    }

    static SecureChannel Connect()
    {
        var channel = new SecureChannel(new BluetoothSerialConnection(AdapterTests.AdapterName()));
        channel.Initialize();
        return channel;
    }

    [Fact]
    public void LiveValuesOfTheChosenParameterAreWrittenToTheCsvWithGpsColumns()
    {
        var channel = Connect();
        string path = Path.GetTempFileName();
        try
        {
            channel.EndSession();
            var rpm = new AnalogLogParam { Name = "Engine speed", ReadMethod = ParameterNames.NameFor514, ReadAddress = 0x03F40C, DataType = DataType.UInt16,
                Scaling = new AnalogScaling { UnitName = "rpm", Multiplier = 0.25f } };
            var logger = new GpsCsvLogger(channel, null) { GpsSource = () => new GeoPoint(51.5, -0.12, 30) };
            logger.Channels = new[] { new LogMessage(new Engine(), new LogParam[] { rpm }) };
            var samples = new System.Collections.Concurrent.BlockingCollection<TimingProfile>();
            logger.SampleLogged += (s, sample) => samples.Add(sample);
            logger.StartRecording();
            logger.OpenLogFile(path, new Dictionary<string, string> { ["Vehicle"] = "sample" });
            // Samples relayed before the file opened are not in it (on a busy machine the open can come a few samples after
            // the start), nor perhaps the one in flight as it opened: those after it are counted, one more.
            while (samples.TryTake(out _)) { }
            for (int i = 0; i < 4; i++) Assert.True(samples.TryTake(out _, 5000));
            logger.CloseFile();
            logger.StopRecording();
            // metadata, the header (time, marks, the parameter, latitude, longitude, altitude), then a row a sample
            var lines = File.ReadAllLines(path);
            Assert.Equal("\"Vehicle\":\"sample", lines[0]);
            Assert.Contains(",Engine speed (rpm),", lines[1]);
            Assert.True(lines.Length >= 5);
            var row = lines[2].Split(',');
            Assert.Equal(new[] { "0", "51.5", "-0.12", "30" }, new[] { row[1], row[3], row[4], row[5] });
            Assert.InRange(float.Parse(row[2], System.Globalization.CultureInfo.InvariantCulture), 800, 3200);
        }
        finally
        {
            channel.StartSession();
            File.Delete(path);
        }
    }

    // Both generations' logging batches (SegmentStore, ChangeBatch) start the adapter's channel for the engine; when
    // setting the channel then fails (the adapter takes 0 to 1000), the failed start stops the channel again.
    [Fact]
    public void LoggingBatchWhoseChannelSettingFailsStopsTheChannelItStarted()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            var engine = new Engine();
            var segment = new Segment2(engine.MaxBufferSize, engine.MemoryLayout, new[] { new Request(0x22, new byte[] { 0xF4, 0x0C }) });
            var starts = new System.Action[] { new SegmentStore(channel) { Limit = 2000, Segments = { segment } }.Begin,
                new ChangeBatch(channel) { Generation = 2000, Entries = { segment } }.CommitChanges };
            foreach (var start in starts)
            {
                Assert.Throws<System.ArgumentOutOfRangeException>(start);
                Assert.False(channel.IsReady);
            }
        }
        finally
        {
            channel.StartSession();
        }
    }

    class Vehicle : EcuProfile
    {
        public Vehicle() { AddModule(new Engine()); }
        // A registered vehicle's name: the dashboard manager makes each dashboard's vehicle by it.
        public override string ProfileName => GetNames()[0];
        public override string ProfileTitle => "";
        public override string ProfileCode => "";
    }

    [Fact]
    public async System.Threading.Tasks.Task PerformanceRunTimesTheStandingStartTo100Kph()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            // the throttle (DID F411, raw 20..230 over 5 s) read as a speed of raw - 20 kph: 0 to 100 takes about 1.1 s
            var speed = new AnalogLogParam { Name = "EvbeFen.Perf speed", ReadMethod = ParameterNames.NameFor514, ReadAddress = 0x03F411, DataType = DataType.UInt8,
                Scaling = new AnalogScaling { UnitName = "kph", Multiplier = 1, Offset = -20 } };
            var runner = new PerfRunner(channel, new Vehicle()) { LogParams = new LogParam[] { speed } };
            var results = await runner.MeasureAsync(new[] { PerfMeas.Time0To100kph }, new System.Threading.CancellationTokenSource(20000).Token);
            Assert.InRange(results.Time0To100kph, 900, 1400);
        }
        finally
        {
            channel.StartSession();
        }
    }

    static IEnumerable<Android.Views.View> ViewsOf(Android.Views.View view)
    {
        yield return view;
        if (view is Android.Views.ViewGroup group)
            for (int i = 0; i < group.ChildCount; i++)
                foreach (var child in ViewsOf(group.GetChildAt(i)))
                    yield return child;
    }

    // Generation B's start, then a screen of the hub with the engine speed ("Rpm") to log. The hub can't load the vehicle and
    // the screen's handler with the placeholders (see README), so they are set as its load leaves them.
    static Android.App.Activity OpenLiveScreen(System.Type screen, System.Func<SecureChannel, EcuProfile, Activatable> handler, SecureChannel channel)
    {
        Android.OS.Looper.PrepareMainLooper();
        var app = new MainApplication(System.IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        Android.App.ActivityThread.Current.Bind(app);
        var manager = LoggingPreferencesManager.Instance;
        manager.Settings.IsFirstRun = false;
        app.StartActivity(new Android.Content.Intent(app, typeof(EcuConnectActivity)).SetAction(Android.Content.Intent.ActionMain).AddCategory(Android.Content.Intent.CategoryLauncher));
        RunLoop();
        var vehicle = new Vehicle();
        var rpm = new AnalogLogParam { Name = "Rpm", EcuType = EcuType.Ecm, ReadMethod = ParameterNames.NameFor514, ReadAddress = 0x03F40C, DataType = DataType.UInt16,
            Scaling = new AnalogScaling { UnitName = "rpm", Multiplier = 0.25f } };
        var session = typeof(LoggingPreferencesManager).BaseType;
        session.GetProperty("Catalog").SetValue(manager, vehicle);
        session.GetProperty("Records").SetValue(manager, new Dictionary<EcuDefinition, ImageDescriptor>());
        session.GetProperty("CalibrationIds").SetValue(manager, new Dictionary<EcuDefinition, string>());
        ((Dictionary<EcuDefinition, LogParam[]>)typeof(LoggingPreferencesManager).GetField("logParamsByEcu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager))[vehicle.Modules[0]] = new LogParam[] { rpm };
        session.GetProperty("Device").SetValue(manager, handler(channel, vehicle));
        app.StartActivity(new Android.Content.Intent(app, screen));
        RunLoop();
        return Android.App.ActivityThread.Current.Top;
    }

    static void CloseLiveScreens()
    {
        while (Android.App.ActivityThread.Current.Top is Android.App.Activity top)
        {
            top.Finish();
            RunLoop();
        }
        var session = typeof(LoggingPreferencesManager).BaseType;
        session.GetProperty("Device").SetValue(LoggingPreferencesManager.Instance, null);
        session.GetProperty("Catalog").SetValue(LoggingPreferencesManager.Instance, null);
    }

    static void WaitFor(System.Func<bool> condition)
    {
        for (int i = 0; i < 50 && !condition(); i++)
        {
            Android.OS.Looper.MainLooper.WaitForPost(100);
            RunLoop();
        }
    }

    // Generation B's live dashboard: its default dashboard gauges the engine speed and shows what the vehicle sends.
    [Fact]
    public void LiveDashboardGaugeShowsTheEngineSpeedOfTheVehicle()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            var dashboard = OpenLiveScreen(typeof(DashboardActivity), (link, vehicle) => new DashboardFileStore(link, vehicle), channel);
            var gauge = ViewsOf(dashboard.Window.DecorView).OfType<DrareTo.DashboardGaugeWidgetView>().Single(g => g.NameLabel.Text == "Rpm");
            WaitFor(() => int.TryParse(gauge.ValueLabel.Text, out _));
            Assert.InRange(int.Parse(gauge.ValueLabel.Text), 800, 3200);
        }
        finally
        {
            CloseLiveScreens();
            foreach (string dashboard in DashboardFileStore.GetDashboardDirectories())
                if (DashboardFileStore.LoadDashboardFile(dashboard).VehicleId == new Vehicle().ProfileName)
                    DashboardFileStore.DeleteDirectory(dashboard);
            channel.StartSession();
        }
    }

    static Android.App.Activity Menu(int item)
    {
        var top = Android.App.ActivityThread.Current.Top;
        top.OnOptionsItemSelected(Android.App.ActivityThread.Current.OptionsMenu(top).FindItem(item));
        RunLoop();
        return Android.App.ActivityThread.Current.Top;
    }

    static void Pick(Android.App.Activity screen, int list, int row)
    {
        var view = screen.FindViewById<Android.Widget.ListView>(list);
        view.PerformItemClick(view.GetChildAt(row), row, row);
        RunLoop();
    }

    // Generation B's dashboard manager makes a new dashboard, which the live dashboard opens; a text widget added in edit mode
    // (its editor closed) joins it, and its high threshold set in the threshold editor is kept.
    [Fact]
    public void ANewDashboardOpensAndAWidgetAddedToItKeepsItsEditedThreshold()
    {
        var channel = Connect();
        string name = "Hill climb " + System.Guid.NewGuid().ToString("N");
        try
        {
            channel.EndSession();
            var dashboard = OpenLiveScreen(typeof(DashboardActivity), (link, vehicle) => new DashboardFileStore(link, vehicle), channel);
            Menu(Resource.Id.mnu_list);
            var create = Menu(Resource.Id.MenuCreateDashboard);
            create.FindViewById<Android.Widget.EditText>(Resource.Id.CreateDashboardName).Text = name;
            create.FindViewById<Android.Widget.Button>(Resource.Id.CreateDashboardOk).PerformClick();
            RunLoop();
            Assert.Same(dashboard, Android.App.ActivityThread.Current.Top);
            Assert.Equal(name, DashboardFileStore.LoadDashboardFile(DashboardFileStore.FindDashboardByVehicle(new Vehicle().ProfileName, LoggingPreferencesManager.Instance.Settings.Dashboard.ActiveDashboards[new Vehicle().ProfileName])).Name);

            // Edit mode: the bottom bar's first button adds a widget, its second edits the selected one.
            Menu(Resource.Id.mnu_edit);
            var buttons = ViewsOf(dashboard.Window.DecorView).OfType<Android.Widget.ImageButton>().ToArray();
            buttons[0].PerformClick();
            RunLoop();
            Pick(Android.App.ActivityThread.Current.Top, Resource.Id.instruments_listview, 1);
            Assert.IsType<WidgetConfigActivity>(Android.App.ActivityThread.Current.Top);
            Assert.Same(dashboard, Menu(Resource.Id.WidgetEditorClose));
            string folder = DashboardFileStore.FindDashboardByVehicle(new Vehicle().ProfileName, LoggingPreferencesManager.Instance.Settings.Dashboard.ActiveDashboards[new Vehicle().ProfileName]);
            Assert.Single(DashboardFileStore.LoadDashboardFile(folder).Pages[0].Widgets.OfType<XmlDashboardTextInstrument>());

            // The widget's editor: its high threshold row (7) opens the threshold editor, whose value row (0) takes 90.
            buttons[1].PerformClick();
            RunLoop();
            var editor = Assert.IsType<WidgetConfigActivity>(Android.App.ActivityThread.Current.Top);
            Pick(editor, Resource.Id.listView, 7);
            var threshold = Assert.IsType<ThresholdEditActivity>(Android.App.ActivityThread.Current.Top);
            Pick(threshold, Resource.Id.list, 0);
            SettingsTests.First<Android.Widget.EditText>(Android.App.ActivityThread.Current.TopDialog.Window.DecorView).Text = "90";
            ((Android.App.AlertDialog)Android.App.ActivityThread.Current.TopDialog).GetButton((int)Android.Content.DialogButtonType.Positive).PerformClick();
            RunLoop();
            threshold.OnBackPressed();
            RunLoop();
            Assert.Equal(90f, WidgetConfigActivity.TextInstrument.ThresholdHigh.Value);
            editor.OnBackPressed();
            RunLoop();
            Menu(Resource.Id.mnu_Done);
            Assert.Equal(90f, DashboardFileStore.LoadDashboardFile(folder).Pages[0].Widgets.OfType<XmlDashboardTextInstrument>().Single().ThresholdHigh.Value);
        }
        finally
        {
            CloseLiveScreens();
            foreach (string folder in DashboardFileStore.GetDashboardDirectories())
                if (DashboardFileStore.LoadDashboardFile(folder).VehicleId == new Vehicle().ProfileName)
                    DashboardFileStore.DeleteDirectory(folder);
            channel.StartSession();
        }
    }

    // Generation B's digital text widget editor: its row titled Select parameter (the last) opens the parameter choice.
    [Fact]
    public void DigitalTextEditorsSelectParameterRowOpensTheParameterChoice()
    {
        DigitalTextWidgetConfigActivity.SharedColors = new XmlDashboardColors();
        DigitalTextWidgetConfigActivity.Widget = new XmlDashboardTextDigInstrument();
        try
        {
            var editor = OpenLiveScreen(typeof(DigitalTextWidgetConfigActivity), (link, vehicle) => null, null);
            Pick(editor, Resource.Id.cfgdigtxt_param_listview, 4);
            Assert.IsType<ParameterSelectActivity>(Android.App.ActivityThread.Current.Top);
        }
        finally
        {
            CloseLiveScreens();
        }
    }

    // Generation B's live dashboard: a landscape dashboard made on the portrait screen asks to turn the device to landscape.
    [Fact]
    public void ALandscapeDashboardOnThePortraitScreenAsksToTurnToLandscape()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            var dashboard = OpenLiveScreen(typeof(DashboardActivity), (link, vehicle) => new DashboardFileStore(link, vehicle), channel);
            Menu(Resource.Id.mnu_list);
            var create = Menu(Resource.Id.MenuCreateDashboard);
            create.FindViewById<Android.Widget.EditText>(Resource.Id.CreateDashboardName).Text = "Track " + System.Guid.NewGuid().ToString("N");
            create.FindViewById<Android.Widget.ImageButton>(2131165298).PerformClick();
            create.FindViewById<Android.Widget.Button>(Resource.Id.CreateDashboardOk).PerformClick();
            RunLoop();
            Assert.Same(dashboard, Android.App.ActivityThread.Current.Top);
            Assert.Contains("Please rotate your device to landscape mode!", ViewsOf(dashboard.Window.DecorView).OfType<Android.Widget.TextView>().Select(text => text.Text));
        }
        finally
        {
            CloseLiveScreens();
            foreach (string folder in DashboardFileStore.GetDashboardDirectories())
                if (DashboardFileStore.LoadDashboardFile(folder).VehicleId == new Vehicle().ProfileName)
                    DashboardFileStore.DeleteDirectory(folder);
            channel.StartSession();
        }
    }

    // Generation B's data log: no parameter chosen is refused; the one chosen shows its live value, and a log started and
    // stopped is written to a CSV of the files folder.
    [Fact]
    public void DataLogShowsTheChosenParameterLiveAndWritesItsCsv()
    {
        var channel = Connect();
        Dispatcher.Initialize(new Android.App.Application());
        string preferences = Path.Combine(LoggingPreferencesManager.PreferencesDirectory, ".configxml");
        Directory.CreateDirectory(LoggingPreferencesManager.PreferencesDirectory);
        try
        {
            channel.EndSession();
            File.Delete(preferences);
            var log = OpenLiveScreen(typeof(DataLogActivity), (link, vehicle) => new GpsCsvLogger(link, vehicle), channel);
            log.OnOptionsItemSelected(Android.App.ActivityThread.Current.OptionsMenu(log).FindItem(DrareTo.Resource.Id.logfiles_info));
            RunLoop();
            var choice = Assert.IsType<SelectParametersActivity>(Android.App.ActivityThread.Current.Top);
            choice.OnBackPressed();
            Assert.Same(choice, Android.App.ActivityThread.Current.Top);
            Android.App.ActivityThread.Current.TopDialog.Dismiss();
            var parameters = choice.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.lvParameters);
            parameters.PerformItemClick(parameters.GetChildAt(0), 0, 0);
            choice.OnBackPressed();
            RunLoop();

            // The row (name, value, unit, ...), after the history header, is made again with each sample.
            string Row(int column) => ((Android.Widget.TextView)((Android.Views.ViewGroup)log.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.log_list_view).GetChildAt(1)).GetChildAt(column)).Text;
            WaitFor(() => int.TryParse(Row(1), out _));
            Assert.Equal("Rpm", Row(0));
            Assert.InRange(int.Parse(Row(1)), 800, 3200);
            var startStop = log.FindViewById<Android.Widget.Button>(DrareTo.Resource.Id.download_button);
            var before = Directory.GetFiles(Dispatcher.RootDirectory, "*", SearchOption.AllDirectories);
            startStop.PerformClick();
            WaitFor(() => false);
            startStop.PerformClick();
            string csv = Directory.GetFiles(Dispatcher.RootDirectory, "*", SearchOption.AllDirectories).Except(before).Single();
            Assert.Contains(File.ReadAllLines(csv), line => line.EndsWith(",Rpm (rpm)"));
            File.Delete(csv);
        }
        finally
        {
            CloseLiveScreens();
            File.Delete(preferences);
            channel.StartSession();
        }
    }

    class EngineA : EcuInfo2
    {
        public override AddressRange2 GetAddressRange(ReadContext context) => new AddressRange2 { RequestId = 0x7E0, ResponseId = 0x7E8 };
    }

    class VehicleA : EcuProvider
    {
        public VehicleA() { AddEntry(new EngineA()); }
        public override string DisplayName => EcuProvider.GetNames()[0];
        public override string Summary => "";
        public override string LookupKey => "";
    }

    // Forty 4-byte values read by memory address (0xA8): each value byte takes a 3-byte address of its own, and a
    // request holds at most 43 of them after its type byte, in both generations' readers.
    [Fact]
    public void MemoryReadsOfManyFourByteValuesHoldAtMostFortyThreeAddressesARequest()
    {
        AnalogLogParam Value(string method, int i) =>
            new AnalogLogParam { ReadMethod = method, ReadAddress = (uint)(0x1000 + 4 * i), DataType = DataType.UInt32, Scaling = new AnalogScaling() };
        var readerA = new MemoryReadCommand(new Message(new EngineA(), null));
        var readerB = new SegmentedReadCommand(new Session(new Engine(), null));
        for (int i = 0; i < 40; i++)
        {
            readerA.AddLogParam(Value(ErrorMessages.Message16900, i), new Measurement());
            readerB.AddValue(Value(ParameterNames.NameFor16900, i), new Reading());
        }
        readerA.AttachToConnection();
        readerB.Unsubscribe();
        foreach (var requests in new[] { readerA.BuildRequests(), readerB.BuildRequests() })
        {
            Assert.All(requests, r => Assert.InRange(r.Data.Length, 1 + 3, 1 + 43 * 3));
            Assert.Equal(requests.Length + 40 * 4 * 3, requests.Sum(r => r.Data.Length));
        }
    }

    // Values read by a 3-byte address and a size, in both generations' readers: two at one address share its request,
    // and one whose address reads like another's address and size (0x001004 beside 0x000010, 4 bytes) gets its own.
    [Fact]
    public void AddressedReadsShareARequestOnlyForTheSameAddress()
    {
        AnalogLogParam Value(string method, uint address, DataType type) =>
            new AnalogLogParam { ReadMethod = method, ReadAddress = address, DataType = type, Scaling = new AnalogScaling() };
        var readerA = new AddressedFrameReader(new Message(new EngineA(), null));
        var readerB = new BasicLogSource(new Session(new Engine(), null));
        foreach (var (address, type) in new[] { (0x1000u, DataType.UInt16), (0x1000u, DataType.UInt16), (0x10u, DataType.UInt32), (0x1004u, DataType.UInt16) })
        {
            readerA.AddLogParam(Value(ErrorMessages.Message515, address, type), new Measurement());
            readerB.AddValue(Value(ParameterNames.NameFor515, address, type), new Reading());
        }
        foreach (var requests in new[] { readerA.BuildRequests(), readerB.BuildRequests() })
            Assert.Equal(new[] { new byte[] { 0x00, 0x10, 0x00, 2 }, new byte[] { 0x00, 0x00, 0x10, 4 }, new byte[] { 0x00, 0x10, 0x04, 2 } },
                requests.Select(r => r.Data));
    }

    // A reader of dynamically defined identifiers (RomBlockBuilder) defines F300 from the engine speed's DID on
    // attaching, and its request reads the value through it.
    class DynamicIdReader : RomBlockBuilder
    {
        public DynamicIdReader(Message message) : base(message) { }
        public override string[] AllowedReadMethods => new[] { ErrorMessages.Message514 };
        protected override ushort FirstAddress => 0xF300;
        protected override ushort LastAddress => 0xF301;
        protected override int MaxOffset => 8;
        protected override int PageSize => 8;
        protected override int BlockSize => 8;
        protected override int ChunkLength => 1;
        protected override int ChunkParamCount => 1;
        protected override bool HasChecksum => false;
    }

    [Fact]
    public void DynamicIdentifierDefinedOnAttachingReadsTheEngineSpeed()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            var engine = new EngineA();
            var stream = new SlotStore(channel, engine.BaseAddress, engine.GetAddressRange(ReadContext.Logging));
            var reader = new DynamicIdReader(new Message(engine, stream));
            var rpm = new Measurement();
            reader.AddLogParam(new AnalogLogParam { ReadMethod = ErrorMessages.Message514, ReadAddress = 0x03F40C, DataType = DataType.UInt16,
                Scaling = new AnalogScaling { Multiplier = 0.25f } }, rpm);
            stream.Connect();
            try
            {
                reader.AttachToConnection();
                var requests = reader.BuildRequests();
                Assert.Equal(new byte[] { 0xF3, 0x00 }, requests.Single().Data);
                reader.ParseResponses(new[] { stream.Exchange(requests[0]) }, 0, 1);
                Assert.InRange(rpm.Value, 800, 3200);
            }
            finally
            {
                stream.Disconnect();
            }
        }
        finally
        {
            channel.StartSession();
        }
    }

    [Fact]
    public void GenerationALoggerWritesTheChosenParameterToItsCsv()
    {
        var channel = Connect();
        string path = Path.GetTempFileName();
        try
        {
            channel.EndSession();
            var rpm = new AnalogLogParam { Name = "Engine speed", ReadMethod = ErrorMessages.Message514, ReadAddress = 0x03F40C, DataType = DataType.UInt16,
                Scaling = new AnalogScaling { UnitName = "rpm", Multiplier = 0.25f } };
            var vehicle = new VehicleA();
            var logger = new ZReadings(channel, vehicle) { Channels = new[] { new ParamBlock(vehicle.Entries[0], new LogParam[] { rpm }) } };
            var samples = new System.Collections.Concurrent.BlockingCollection<ChannelConfig>();
            logger.SampleReceived += (s, sample) => samples.Add(sample);
            logger.Start3();
            logger.Open(path, new Dictionary<string, string> { ["Vehicle"] = "sample" });
            // as in the generation-B logger's test: only samples relayed after the file opened are in it
            while (samples.TryTake(out _)) { }
            for (int i = 0; i < 4; i++) Assert.True(samples.TryTake(out _, 5000));
            logger.Close();
            logger.Stop3();
            // the header (time, marks, the parameter) and a row a sample: seconds ("N2"), marks, the value's text
            // (the table writer's line end is a hidden string, so the rows are found by their form)
            string text = File.ReadAllText(path);
            Assert.Contains(",Engine speed (rpm)", text);
            var rows = System.Text.RegularExpressions.Regex.Matches(text, @"\d+\.\d\d,0,(\d+)");
            Assert.True(rows.Count >= 3);
            Assert.InRange(int.Parse(rows[0].Groups[1].Value), 800, 3200);
        }
        finally
        {
            channel.StartSession();
            File.Delete(path);
        }
    }

    // Generation A's hub pushes a screen on the vehicle's session. The hub can't load the vehicle with the placeholders
    // (see README), so the vehicle (its engine logs "Rpm" by default) and the session are set as its load leaves them.
    static void PushLiveScreen(EvbeFen.Android.Viewtiful.ViewController screen, System.Func<SecureChannel, EcuProvider, BaseService> handler, SecureChannel channel,
        AndroidX.AppCompat.App.AppCompatActivity activity = null)
    {
        Android.OS.Looper.PrepareMainLooper();
        var app = new ApplicationHost(System.IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
        Android.App.ActivityThread.Current.Bind(app);
        var manager = SettingsManager.Instance;
        var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        var vehicle = new VehicleA();
        var rpm = new AnalogLogParam { Name = "Rpm", ReadMethod = ErrorMessages.Message514, ReadAddress = 0x03F40C, DataType = DataType.UInt16, LogByDefault = true,
            Scaling = new AnalogScaling { UnitName = "rpm", Multiplier = 0.25f } };
        typeof(SettingsManager).BaseType.GetField("currentVehicle", fields).SetValue(manager, vehicle);
        ((Dictionary<EcuInfo2, LogParam[]>)typeof(SettingsManager).GetField("cachedParams", fields).GetValue(manager))[vehicle.Entries[0]] = new LogParam[] { rpm };
        typeof(SettingsManager).BaseType.GetField("currentSession", fields).SetValue(manager, handler(channel, vehicle));
        activity ??= new AndroidX.AppCompat.App.AppCompatActivity();
        activity.SetTheme(app.CurrentTheme.StyleResourceId);
        var navigation = new EvbeFen.Android.Viewtiful.NavigationController(new AboutPage()) { Activity = activity, ApplicationContext = app };
        navigation.InvokeInit();
        navigation.DoLoadView();
        navigation.PushViewController(screen, false);
    }

    static void ReleaseLiveScreen(EvbeFen.Android.Viewtiful.ViewController screen)
    {
        screen.DeInit();
        var fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        typeof(SettingsManager).BaseType.GetField("currentSession", fields).SetValue(SettingsManager.Instance, null);
        typeof(SettingsManager).BaseType.GetField("currentVehicle", fields).SetValue(SettingsManager.Instance, null);
    }

    // Generation A's live log shows the vehicle's default parameter live.
    [Fact]
    public void GenerationALiveLogShowsTheEngineSpeedOfTheVehicle()
    {
        var channel = Connect();
        var screen = new LogListScreen();
        try
        {
            channel.EndSession();
            PushLiveScreen(screen, (link, vehicle) => new ZReadings(link, vehicle), channel);
            // the header, then the parameter's row: name, value, minimum, maximum, unit
            string Row(int column) => ((Android.Widget.TextView)((Android.Views.ViewGroup)screen.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.item_list).GetChildAt(1)).GetChildAt(column)).Text;
            WaitFor(() => int.TryParse(Row(1), out _));
            Assert.Equal("Rpm", Row(0));
            Assert.InRange(int.Parse(Row(1)), 800, 3200);
        }
        finally
        {
            ReleaseLiveScreen(screen);
            channel.StartSession();
        }
    }

    // An activity as generation A's (ViewControllerActivity) hands its screens their permission results, on a device that
    // has the location permission once it was asked for.
    class LocationAskedActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        bool asked;
        public override Android.Content.PM.Permission CheckSelfPermission(string permission)
            => asked || permission != Android.Manifest.Permission.AccessFineLocation ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            asked = true;
            EvbeFen.Android.Viewtiful.ViewController.DeliverPermissionResult(requestCode, permissions, grantResults);
        }
    }

    // Generation A's live log, GPS coordinates logged, asks for the location permission and, granted, shows the GPS fix's
    // position and accuracy in its GPS status (the stand-in's GPS, which gives no accuracy, has its fix from
    // EVBEFEN_LOCATION for this case only).
    [Fact]
    public void GenerationALiveLogShowsTheGpsFixOnceThePermissionIsGranted()
    {
        var channel = Connect();
        var screen = new LogListScreen();
        System.Environment.SetEnvironmentVariable("EVBEFEN_LOCATION", "51.5,-0.12,30");
        try
        {
            channel.EndSession();
            Android.App.ActivityThread.Current.Bind(new ApplicationHost(System.IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
            SettingsManager.Instance.Settings.GpsCoordinatesInLogFiles = true;
            PushLiveScreen(screen, (link, vehicle) => new ZReadings(link, vehicle), channel, new LocationAskedActivity());
            var status = screen.View.FindViewById<Android.Widget.TextView>(DrareTo.Resource.Id.status_text);
            WaitFor(() => status.Text.Contains("51.5"));
            Assert.Equal("(51.5, -0.12)\nACCURACY: 0.0m", status.Text);
        }
        finally
        {
            ReleaseLiveScreen(screen);
            SettingsManager.Instance.Settings.GpsCoordinatesInLogFiles = false;
            System.Environment.SetEnvironmentVariable("EVBEFEN_LOCATION", null);
            channel.StartSession();
        }
    }

    // Generation A's dashboard (a vehicle's dashboard file, as the app keeps it) gauges the engine speed live.
    [Fact]
    public void GenerationADashboardGaugeShowsTheEngineSpeedOfTheVehicle()
    {
        var channel = Connect();
        var screen = new DashboardController();
        Dispatcher.Initialize(new Android.App.Application());
        string folder = Path.Combine(BlockWriter.VehiclesRoot, "logging-test");
        try
        {
            channel.EndSession();
            Directory.CreateDirectory(folder);
            var gauge = new GaugeInstrument { Width = 200, Height = 200, Min = 0, Max = 8000, ParamRef = new XmlLogParamRef { Name = "Rpm", DisplayUnitString = "rpm", ReadMethod = ErrorMessages.Message514 } };
            BlockWriter.SaveVehicleData(folder, new DashboardFile { VehicleId = new VehicleA().DisplayName, ScreenWidth = 360, ScreenHeight = 640,
                Pages = new[] { new DashboardPage { Widgets = new PositionedWidget[] { gauge } } } });
            PushLiveScreen(screen, (link, vehicle) => new BlockWriter(link, vehicle), channel);
            var view = ViewsOf(screen.View).OfType<DrareTo.DashboardGaugeWidgetView>().Single();
            WaitFor(() => int.TryParse(view.ValueLabel.Text, out _));
            Assert.Equal("Rpm", view.NameLabel.Text);
            Assert.InRange(int.Parse(view.ValueLabel.Text), 800, 3200);
            var menu = new Android.Views.MenuBuilder(Android.App.Application.Context);
            Assert.True(screen.CreateOptionsMenu(menu) && screen.PrepareOptionsMenu(menu));
            Assert.True(menu.FindItem(DrareTo.Resource.Id.DashboardEdit).IsVisible);
        }
        finally
        {
            ReleaseLiveScreen(screen);
            Directory.Delete(folder, true);
            channel.StartSession();
        }
    }

    // Generation A's chart editor (as the dashboard opens it on a chart of its page, the vehicle loaded): its rows open the
    // editing their values show, the title's dialog renames the chart and the channel count's row opens its channel list;
    // a channel added there takes a colour picked on its colour row, shown again on that row and in the list.
    [Fact]
    public void GenerationAChartEditorRenamesTheChartAndItsNewChannelShowsThePickedColour()
    {
        var chart = new DashboardChartInstrument();
        var editor = new ChartSettingsViewController { Scheme = new DashboardFile().Colors, Settings = chart };
        PushLiveScreen(editor, (link, vehicle) => null, null);
        var rows = editor.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.item_list);
        // Row 3 shows the title: its dialog's text becomes the chart's title, shown in the row.
        rows.PerformItemClick(rows.GetChildAt(3), 3, 3);
        var dialog = (Android.App.AlertDialog)Android.App.ActivityThread.Current.TopDialog;
        ViewsOf(dialog.Window.DecorView).OfType<Android.Widget.EditText>().Single().Text = "Boost";
        dialog.GetButton((int)Android.Content.DialogButtonType.Positive).PerformClick();
        Assert.Equal("Boost", chart.Title);
        Assert.Contains("Boost", ViewsOf(rows.GetChildAt(3)).OfType<Android.Widget.TextView>().Select(t => t.Text));
        // Row 1 shows the channel count: it opens the chart's channels.
        rows.PerformItemClick(rows.GetChildAt(1), 1, 1);
        var navigation = editor.NavigationController;
        var channels = Assert.IsType<ChannelListPage>(navigation.TopViewController);
        Assert.Same(chart, channels.Model);
        var menu = new Android.Views.MenuBuilder(Android.App.Application.Context);
        channels.CreateOptionsMenu(menu);
        channels.OptionsItemSelected(menu.FindItem(DrareTo.Resource.Id.menu_add));
        Android.Graphics.Color Swatch(int list, int row) => ((Android.Graphics.Drawables.ColorDrawable)ViewsOf(navigation.TopViewController.View
            .FindViewById<Android.Widget.ListView>(list).GetChildAt(row)).Last().Background).Color;
        // The channel's row 1 is its colour: the picker's first swatch colours the channel, and its row shows it.
        navigation.TopViewController.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.list).PerformItemClick(null, 1, 1);
        var grid = Assert.IsType<ColorPickerScreen>(navigation.TopViewController).View.FindViewById<Android.Widget.GridView>(DrareTo.Resource.Id.color_grid);
        grid.PerformItemClick(grid.GetChildAt(0), 0, 0);
        Assert.Equal("#082938", chart.Channels.Single().Color);
        navigation.PopViewController(false);
        Assert.Equal(Android.Graphics.Color.ParseColor("#082938"), Swatch(DrareTo.Resource.Id.list, 1));
        navigation.PopViewController(false);
        Assert.Equal(Android.Graphics.Color.ParseColor("#082938"), Swatch(DrareTo.Resource.Id.channel_list, 0));
        ReleaseLiveScreen(editor);
    }

    // Generation A's bar editor (as the dashboard opens it on a bar of its page, the vehicle loaded): a bar of the engine
    // speed with no limits of its own is previewed on the engine speed's range.
    [Fact]
    public void GenerationABarEditorPreviewsTheEngineSpeedOnAnEngineSpeedRange()
    {
        var bar = new DashboardBarInstrument { ParamRef = new XmlLogParamRef { Name = "Rpm", DisplayUnitString = "rpm", ReadMethod = ErrorMessages.Message514 } };
        var editor = new BarWidgetSettingsController { Scheme = new DashboardFile().Colors, Model = bar };
        PushLiveScreen(editor, (link, vehicle) => null, null);
        var preview = ViewsOf(editor.View).OfType<DrareTo.DashboardBarWidgetView>().Single();
        Assert.Equal((0f, 8000f), (preview.Min, preview.Max));
        ReleaseLiveScreen(editor);
    }

    // Generation A's text widget editor (the vehicle loaded, its engine speed the widget's parameter): its Colours row opens
    // the widget's colours.
    [Fact]
    public void GenerationATextWidgetEditorOpensItsColours()
    {
        var text = new TextInstrument { ParamRef = new EvbeFen.XmlFiles.XmlLogParamRef { Name = "Rpm", DisplayUnitString = "rpm", ReadMethod = ErrorMessages.Message514 } };
        var editor = new ParameterSettingsController { Scheme = new DashboardFile().Colors, Parameter = text };
        PushLiveScreen(editor, (link, vehicle) => null, null);
        var rows = editor.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.item_list);
        rows.PerformItemClick(rows.GetChildAt(5), 5, 5);
        var colours = Assert.IsType<TextInstrumentColorSettingsController>(editor.NavigationController.TopViewController);
        Assert.Same(text.Colors, colours.CustomColors);
        editor.NavigationController.PopViewController(false);
        ReleaseLiveScreen(editor);
    }

    // Generation A's channel list: a channel added there and saved with Done in its editor stays in the chart and its list.
    [Fact]
    public void GenerationAChannelAddedToAChartAndSavedIsKept()
    {
        var chart = new DashboardChartInstrument();
        var channels = new ChannelListPage { Model = chart };
        PushLiveScreen(channels, (link, vehicle) => null, null);
        var navigation = channels.NavigationController;
        var menu = new Android.Views.MenuBuilder(Android.App.Application.Context);
        channels.CreateOptionsMenu(menu);
        channels.OptionsItemSelected(menu.FindItem(DrareTo.Resource.Id.menu_add));
        var editor = Assert.IsType<ParameterListPage>(navigation.TopViewController);
        var done = new Android.Views.MenuBuilder(Android.App.Application.Context);
        editor.CreateOptionsMenu(done);
        editor.OptionsItemSelected(done.FindItem(DrareTo.Resource.Id.action_done));
        Assert.Same(channels, navigation.TopViewController);
        Assert.Single(chart.Channels);
        Assert.Equal(1, channels.View.FindViewById<Android.Widget.ListView>(DrareTo.Resource.Id.channel_list).ChildCount);
        ReleaseLiveScreen(channels);
    }

    // Generation A's performance runner times a standing start to 100 kph on its speed parameter (named by a hidden prefix:
    // the placeholder's text stands for it), the throttle read as raw - 20 kph as in the generation-B run above.
    [Fact]
    public async System.Threading.Tasks.Task GenerationAPerformanceRunTimesTheStandingStartTo100Kph()
    {
        var channel = Connect();
        try
        {
            channel.EndSession();
            var speed = new AnalogLogParam { Name = StringTable.GetString(39445) + " speed", ReadMethod = ErrorMessages.Message514, ReadAddress = 0x03F411, DataType = DataType.UInt8,
                Scaling = new AnalogScaling { UnitName = "kph", Multiplier = 1, Offset = -20 } };
            var runner = new AccelerationTestRunner(channel, new VehicleA()) { LogParams = new LogParam[] { speed } };
            var results = await runner.MeasureAsync(new[] { PerfMeas.Time0To100kph }, new System.Threading.CancellationTokenSource(20000).Token);
            Assert.InRange(results.Time0To100kph, 900, 1400);
        }
        finally
        {
            channel.StartSession();
        }
    }
}
