using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvbeFen.App;

/// <summary>
/// The generation-A state manager's base (SettingsManager): the vehicle interface (IEcuSession) reached
/// through the Transport, the vehicle (EcuProvider) on it, what was read from its ECUs, and the one tool
/// session (BaseService) open on it. It is the twin of VehicleSessionBase, whose members carry the
/// generation-B types and names (Connections, ActiveSession, Catalog, Device...).
/// </summary>
internal abstract class VehicleInterfaceSessionBase<TSettings> where TSettings : SettingsBase
{
    TSettings settings;

    StoreProvider transport;

    IEcuSession vehicleInterface;

    LoggingEcuSession loggingInterface;

    string interfaceName;

    EcuProvider currentVehicle;

    bool isVehicleSelected;

    BaseService currentSession;

    IReadOnlyDictionary<EcuInfo2, string> itemNames;

    IReadOnlyDictionary<EcuInfo2, string> itemData;

    IReadOnlyDictionary<EcuInfo2, DeviceProfile> itemStates;

    DeviceProfile resultState;

    string readValue;

    MemoryStream log;

    bool isLogging;

    int batchCount;

    bool stateChangePending;

    bool isUpdating;

    public TSettings Settings {
        get {
            return settings;
        }

        protected set {
            settings = value;
        }
    }

    /// <summary>
    /// Where the interfaces are found and opened (Bluetooth, USB); a transport that closes on its own
    /// tells this session through Changed.
    /// </summary>
    public StoreProvider Transport {
        get {
            return transport;
        }

        set {
            if (transport != null)
            {
                transport.Changed -= HandleTransportChanged;
            }
            transport = value;
            if (transport != null)
            {
                transport.Changed += HandleTransportChanged;
            }
        }
    }

    protected IEcuSession VehicleInterface {
        get {
            return vehicleInterface;
        }
    }

    public bool HasInterface {
        get {
            return vehicleInterface != null;
        }
    }

    public BaseService CurrentSession {
        get {
            return currentSession;
        }
    }

    public bool HasSession {
        get {
            return currentSession != null;
        }
    }

    public EcuProvider CurrentVehicle {
        get {
            return currentVehicle;
        }
    }

    /// <summary>
    /// Set when the user chose the vehicle (SelectVehicleAsync) rather than it being recognised.
    /// </summary>
    public bool IsVehicleSelected {
        get {
            return isVehicleSelected;
        }
    }

    /// <summary>
    /// Settings must be assigned before this is read.
    /// </summary>
    public bool HasDemoVehicle {
        get {
            return Settings.DemoVehicle != null;
        }
    }

    /// <summary>
    /// The calibration id read from each ECU (null where it could not be read).
    /// </summary>
    public IReadOnlyDictionary<EcuInfo2, string> ItemNames {
        get {
            return itemNames;
        }
    }

    /// <summary>
    /// The name of the map each ECU that is unlocked with a seed key runs.
    /// </summary>
    public IReadOnlyDictionary<EcuInfo2, string> ItemData {
        get {
            return itemData;
        }
    }

    /// <summary>
    /// What was read from each ECU that keeps a device profile.
    /// </summary>
    public IReadOnlyDictionary<EcuInfo2, DeviceProfile> ItemStates {
        get {
            return itemStates;
        }
    }

    /// <summary>
    /// The ECM's device profile.
    /// </summary>
    public DeviceProfile ResultState {
        get {
            return resultState;
        }
    }

    /// <summary>
    /// The vehicle's VIN, as the ECM reports it.
    /// </summary>
    public string ReadValue {
        get {
            return readValue;
        }
    }

    public string ProductName {
        get {
            return vehicleInterface?.DeviceName;
        }
    }

    public string VehicleVin {
        get {
            return vehicleInterface?.ReadVin();
        }
    }

    public string CalibrationId {
        get {
            return vehicleInterface?.ReadCalibrationId();
        }
    }

    public string HardwareId {
        get {
            return vehicleInterface?.ReadSerial();
        }
    }

    public bool IsLogging {
        get {
            return isLogging;
        }
    }

    /// <summary>
    /// Whether the app went to the background (generation B's session tells it by IsConnected, which its
    /// application sets on a background timeout); nothing in generation A tells it, so it stays false.
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// A finished log is there to be saved only while no logging runs.
    /// </summary>
    public bool HasLog {
        get {
            return !isLogging && log != null;
        }
    }

    /// <summary>
    /// Raised when the interface is lost and the session released.
    /// </summary>
    public event EventHandler StateChanged;

    /// <summary>
    /// Raised with a message for the user (an import's outcome).
    /// </summary>
    public event EventHandler<TimeoutEventArgs> StatusChanged;

    /// <summary>
    /// The interfaces that can be connected; with a demo vehicle only the demo entry.
    /// </summary>
    public string[] ListItems()
    {
        if (HasDemoVehicle)
        {
            return new string[] { StringTable.GetString(68759) };
        }
        return Transport.ListNames();
    }

    public void BeginBatch()
    {
        // Batches nest; a lost interface inside one is handled when the outermost batch ends.
        ++batchCount;
    }

    public void EndBatch()
    {
        if (batchCount == 0)
        {
            throw new InvalidOperationException("EndBatch without BeginBatch");
        }
        batchCount = batchCount - 1;
        if (batchCount != 0)
        {
            return;
        }
        if (stateChangePending)
        {
            stateChangePending = false;
            RaiseStateChanged();
        }
    }

    /// <summary>
    /// Opens the named interface: the demo entry runs the demo vehicle in-process, any other name is
    /// fetched from the Transport and spoken to over the adapter protocol.
    /// </summary>
    public async Task ConnectAsync(string name)
    {
        if (name == null)
        {
            throw new ArgumentNullException(nameof(name));
        }
        if (HasInterface)
        {
            throw new InvalidOperationException("An interface is already connected");
        }

        Trace.TraceInformation("Connecting " + name);

        IEcuSession opened;
        if (name == StringTable.GetString(68759))
        {
            opened = CreateInterface(EcuProvider.Create(Settings.DemoVehicle));
        }
        else
        {
            Transport2 link = await Transport.FetchAsync(name);
            opened = new SecureChannel(link);
            try
            {
                await Task.Run(() => opened.Reset2());
            }
            catch
            {
                Transport.Flush();
                throw;
            }
        }

        loggingInterface = new LoggingEcuSession(opened);
        if (isLogging)
        {
            loggingInterface.StartLogging(log, true);
        }
        vehicleInterface = loggingInterface;
        interfaceName = name;
        OnSessionStarted();
    }

    /// <summary>
    /// Opens the first interface that the caller lets through (asked with its name, a USB permission
    /// for instance); false if none did.
    /// </summary>
    public async Task<bool> ValidateAsync(LogMessageHandler progress, Func<string, bool> permission, CancellationToken cancellationToken)
    {
        foreach (string name in await Task.Run(() => ListItems(), cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Invoke(name, -1);
            if (!await Task.Run(() => permission(name), cancellationToken))
            {
                continue;
            }
            await ConnectAsync(name);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks a passcode against the interface's: right, wrong, or locked out for a while.
    /// </summary>
    public ReadResult CheckPasscode(string passcode)
    {
        return ((IDataChannel)loggingInterface.Inner).Resolve(passcode);
    }

    /// <summary>
    /// Sets the interface's passcode, when it has none or has been unlocked.
    /// </summary>
    public void ChangePasscode(string passcode)
    {
        ((IDataChannel)loggingInterface.Inner).Register(passcode);
    }

    /// <summary>
    /// What must happen before the vehicle can be read (the twin of generation B's LoadVehicleAsync):
    /// an interface without a passcode has one set up first, then the passcode stored for it must be
    /// the interface's, and the interface must be authorised (access is denied otherwise, as generation B
    /// asks for registering it). The demo vehicle's interface has none.
    /// </summary>
    public async Task<LoadResult> ReadStatusAsync()
    {
        if (!(loggingInterface.Inner is IFileStore store))
        {
            return LoadResult.Ready;
        }
        return await Task.Run(() =>
        {
            if (!store.IsValid())
            {
                return LoadResult.PasscodeSetupRequired;
            }
            if (!IsPasscodeAccepted())
            {
                return LoadResult.PasscodeRequired;
            }
            return ((IEcuConnection)loggingInterface.Inner).IsAuthenticated() ? LoadResult.Ready : LoadResult.AccessDenied;
        });
    }

    /// <summary>
    /// True when the interface has no passcode, or the one stored for it is right.
    /// </summary>
    public async Task<bool> IsCompatibleAsync()
    {
        if (!(loggingInterface.Inner is IFileStore store))
        {
            return true;
        }
        return await Task.Run(() => !store.IsValid() || IsPasscodeAccepted());
    }

    bool IsPasscodeAccepted()
    {
        string passcode = Settings.PasscodeForInterface(interfaceName);
        return passcode != null && CheckPasscode(passcode) == ReadResult.Success;
    }

    /// <summary>
    /// The interface's own settings (the twin of generation B's GetVehicleStateAsync), in the slots the
    /// interface settings screen shows them in: registered, the vehicle it is bound to (its label), its
    /// calibration id, its burn count (counter) and its firmware version.
    /// </summary>
    public async Task<ConnectionSettings> ReadDiagnosticsAsync()
    {
        IEcuConnection connection = (IEcuConnection)loggingInterface.Inner;
        return await Task.Run(() => new ConnectionSettings
        {
            Enabled = connection.IsAuthenticated(),
            Label = connection.GetVersion(),
            Address = interfaceName,
            Username = connection.GetLabel(),
            Password = connection.GetCalibrationId(),
            Token = connection.GetCounter().ToString(),
            Name = connection.DeviceName,
            Timeout = connection.Timeout
        });
    }

    /// <summary>
    /// Gives the connected interface a new name (its label).
    /// </summary>
    public async Task SetVehicleAsync(string name)
    {
        IEcuConnection connection = (IEcuConnection)loggingInterface.Inner;
        await Task.Run(() => connection.SetLabel(name));
    }

    public string[] ListConnectionItems() => ListItems();

    /// <summary>
    /// Whether the connected interface has a passcode (the passcode settings ask for the old one then,
    /// and the passcode recovery has failed while it does).
    /// </summary>
    public bool IsLinkActive() => ((IDataChannel)loggingInterface.Inner).IsClosed();

    /// <summary>
    /// Whether the interface still answers (the recovery's countdown waits for it to go).
    /// </summary>
    public bool IsVehicleReachable() => HasInterface && vehicleInterface.CheckLink();

    /// <summary>
    /// Resets the interface (its reset command), as the passcode recovery asks once it is back.
    /// </summary>
    public void ResetLink() => vehicleInterface.Flush();

    /// <summary>
    /// Starts the traffic log (StartLog); the name the import screen gives it is not kept.
    /// </summary>
    public void WriteLog(string name) => StartLog();

    /// <summary>
    /// Closes the interface and forgets the vehicle read on it.
    /// </summary>
    public void Disconnect()
    {
        if (!HasInterface)
        {
            throw new InvalidOperationException("No interface is connected");
        }
        if (HasSession)
        {
            ReleaseSession();
        }

        Trace.TraceInformation("Disconnecting " + interfaceName);

        if (loggingInterface.IsLogging)
        {
            loggingInterface.StopLogging();
        }
        IEcuSession inner = loggingInterface.Inner;
        vehicleInterface = null;
        loggingInterface = null;
        try
        {
            inner.Start();
        }
        finally
        {
            if (interfaceName != StringTable.GetString(68759))
            {
                Transport.Flush();
            }
            interfaceName = null;
            currentVehicle = null;
            isVehicleSelected = false;
            itemNames = null;
            itemData = null;
            itemStates = null;
            resultState = null;
            readValue = null;
            OnSessionStarted();
        }
    }

    /// <summary>
    /// Opens the tool session registered under the key on the current vehicle; null if it fails to
    /// start (the failure is traced).
    /// </summary>
    public BaseService CreateSession(string key)
    {
        return CreateSessionWithSetup(key, null);
    }

    /// <summary>
    /// As CreateSession, with the setup run on the session before it starts.
    /// </summary>
    public BaseService CreateSessionWithSetup(string key, Action<BaseService> setup)
    {
        Trace.TraceInformation("Creating session " + key);

        EnsureReady();

        if (HasSession)
        {
            throw new InvalidOperationException("A session is already open");
        }

        try
        {
            BaseService session = BaseService.Create(key, VehicleInterface, CurrentVehicle);
            setup?.Invoke(session);
            session.Start();
            currentSession = session;
        }
        catch (Exception ex)
        {
            Trace.TraceError("Session failed to start: " + ex.Message);
            currentSession = null;
        }

        return currentSession;
    }

    public void ReleaseSession()
    {
        if (!HasSession)
        {
            throw new InvalidOperationException("No session is open");
        }

        if (currentSession.IsActive)
        {
            currentSession.Stop();
        }
        currentSession = null;
    }

    /// <summary>
    /// Loads the chosen vehicle in place of a recognised one.
    /// </summary>
    public async Task SelectVehicleAsync(string vehicleId, StatusHandler progress, CancellationToken cancellationToken)
    {
        if (vehicleId == null)
        {
            throw new ArgumentNullException(nameof(vehicleId));
        }
        if (!EcuProvider.GetNames().Contains(vehicleId))
        {
            throw new ArgumentException("Unknown vehicle " + vehicleId, nameof(vehicleId));
        }
        EnsureReady();
        currentVehicle = EcuProvider.Create(vehicleId);
        isVehicleSelected = true;
        OnSessionStarted();

        progress?.Invoke(StringTable.GetString(147155), -1, false);

        // A failed read is traced and loading goes on, so a vehicle whose ECU does not answer still
        // opens with what could be read.
        try
        {
            await Task.Run(() => LoadValue());
        }
        catch (Exception ex)
        {
            Trace.TraceError("Reading the VIN failed: " + ex.Message);
        }
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            await Task.Run(() => LoadItemNames());
        }
        catch (Exception ex)
        {
            Trace.TraceError("Reading calibration ids failed: " + ex.Message);
        }

        // Nothing of the previous vehicle's profiles survives the switch.
        itemStates = new Dictionary<EcuInfo2, DeviceProfile>();
        resultState = DeviceProfile.Blank;
        Trace.TraceInformation("Vehicle selected: " + currentVehicle.Summary);
    }

    /// <summary>
    /// Work on the vehicle needs a connected interface.
    /// </summary>
    protected void EnsureReady()
    {
        if (!HasInterface)
        {
            throw new InvalidOperationException("No vehicle interface is connected");
        }
    }

    /// <summary>
    /// Finds which vehicle the interface is on: the demo vehicle, else the one its ECUs' calibration ids
    /// name. The vehicle found is remembered as the last one recognised.
    /// </summary>
    protected void RecogniseVehicle(CancellationToken cancellationToken)
    {
        string vehicleId;
        if (interfaceName == StringTable.GetString(68759))
        {
            vehicleId = Settings.DemoVehicle;
        }
        else
        {
            IEcuConnection connection = (IEcuConnection)(((LoggingEcuSession)VehicleInterface).Inner);
            vehicleId = new EcuCalibrationReader(connection).LookupCalibrationIdCore(cancellationToken);
        }

        if (vehicleId == null)
        {
            throw new Exception("The vehicle was not recognised");
        }

        currentVehicle = EcuProvider.Create(vehicleId);
        isVehicleSelected = false;
        Settings.LastRecognisedVehicleId = vehicleId;
        Settings.Save();
        OnSessionStarted();
    }

    /// <summary>
    /// Reads the VIN from the ECM.
    /// </summary>
    protected void LoadValue()
    {
        readValue = null;
        EcuInfo2 ecm = CurrentVehicle.EcmEntry;
        if (ecm == null || !ecm.SupportsVinRead)
        {
            return;
        }

        ProtocolHandler2 handler = CreateRequest(ecm, ReadContext.Default);
        handler.Connect();
        try
        {
            ecm.OnSuccessGroup?.Replay(handler);
            try
            {
                readValue = new VinDecoder(handler) { SuppressErrors = true }.ReadVin(ecm.VinType);
            }
            finally
            {
                ecm.OnCompletionGroup?.Replay(handler);
            }
        }
        finally
        {
            handler.Disconnect();
        }
    }

    /// <summary>
    /// Reads each ECU's calibration id (null where it cannot be read); a cached id saves connecting to the
    /// ECU.
    /// </summary>
    protected void LoadItemNames()
    {
        var names = new Dictionary<EcuInfo2, string>();

        foreach (EcuInfo2 ecu in CurrentVehicle.Entries)
        {
            // An ECU without a calibration id keeps a null entry.
            if (!ecu.SupportsCalibrationId)
            {
                names[ecu] = null;
                continue;
            }

            ProtocolHandler2 handler = CreateRequest(ecu, ReadContext.Default);
            var reader = new HandlerCalibrationIdReader(handler, ecu.TargetEcuType) { SuppressErrors = true };

            string calibrationId = reader.FindCachedId(ecu.CalibrationIdFormat);
            if (calibrationId != null)
            {
                names[ecu] = calibrationId;
                continue;
            }

            handler.Connect();
            try
            {
                ecu.OnSuccessGroup?.Replay(handler);
                try
                {
                    names[ecu] = reader.GetCalibrationId(ecu.CalibrationIdFormat);
                }
                finally
                {
                    ecu.OnCompletionGroup?.Replay(handler);
                }
            }
            finally
            {
                handler.Disconnect();
            }
        }

        itemNames = names;
    }

    /// <summary>
    /// Reads the map name of each ECU that is unlocked with a seed key.
    /// </summary>
    protected void LoadItemValues()
    {
        var names = new Dictionary<EcuInfo2, string>();
        foreach (EcuInfo2 ecu in CurrentVehicle.Entries.Where(e => e.SupportsReadout))
        {
            names[ecu] = ReadFromEcu(ecu, reader => reader.ReadMapName());
        }
        itemData = names;
    }

    /// <summary>
    /// Reads the device profile of each ECU that is unlocked with a seed key; the ECM's is the ResultState
    /// (Blank when there is no ECM or its profile was not read).
    /// </summary>
    protected void LoadItemStates()
    {
        var states = new Dictionary<EcuInfo2, DeviceProfile>();
        foreach (EcuInfo2 ecu in CurrentVehicle.Entries.Where(e => e.SupportsReadout))
        {
            states[ecu] = ReadFromEcu(ecu, reader => reader.ReadProfile());
        }
        itemStates = states;

        EcuInfo2 ecm = CurrentVehicle.EcmEntry;
        resultState = ecm != null && states.TryGetValue(ecm, out DeviceProfile profile) ? profile : DeviceProfile.Blank;
    }

    T ReadFromEcu<T>(EcuInfo2 ecu, Func<RomPatchReader, T> read)
    {
        ProtocolHandler2 handler = CreateRequest(ecu, ReadContext.Default);
        handler.Connect();
        try
        {
            ecu.OnSuccessGroup?.Replay(handler);
            try
            {
                return read(new RomPatchReader(ecu, handler));
            }
            finally
            {
                ecu.OnCompletionGroup?.Replay(handler);
            }
        }
        finally
        {
            handler.Disconnect();
        }
    }

    /// <summary>
    /// The protocol handler that suits the ECU on this interface (as BaseService.CreateRequest).
    /// </summary>
    protected ProtocolHandler2 CreateRequest(EcuInfo2 ecu, ReadContext context)
    {
        AddressRange2 range = ecu.GetAddressRange(context);
        if (range != null)
        {
            return new SlotStore(VehicleInterface, ecu.SlotLayout, range);
        }

        AccessOptions options = ecu.GetAccessOptions(context);
        if (options != null)
        {
            return new DeviceSession(VehicleInterface, ecu.GetAccessTarget(context), options);
        }

        throw new Exception($"Operation named '{ecu.Name}' not supported by the supplied vehicle interface");
    }

    /// <summary>
    /// Starts keeping the interface's traffic, from now on and on every interface connected while it
    /// runs.
    /// </summary>
    public void StartLog()
    {
        if (isLogging)
        {
            throw new InvalidOperationException("Logging is already running");
        }
        if (log == null)
        {
            log = new MemoryStream();
        }
        log.SetLength(0L);
        isLogging = true;
        if (loggingInterface != null)
        {
            loggingInterface.StartLogging(log, true);
        }
        Trace.TraceInformation("Traffic logging started");
    }

    public void EndLog()
    {
        if (!isLogging)
        {
            throw new InvalidOperationException("Logging is not running");
        }
        if (loggingInterface != null && loggingInterface.IsLogging)
        {
            loggingInterface.StopLogging();
        }
        isLogging = false;
        Trace.TraceInformation("Traffic logging ended");
    }

    /// <summary>
    /// The finished log, deflated; null when there is none.
    /// </summary>
    public byte[] CompressLog()
    {
        if (!HasLog)
        {
            return null;
        }

        using (MemoryStream output = new MemoryStream())
        {
            using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
            {
                log.Position = 0L;
                log.CopyTo(deflate);
            }
            return output.ToArray();
        }
    }

    /// <summary>
    /// The resource files are checked for an update when the last check is more than seven days old
    /// (as VehicleSessionBase.OnReset); the app calls this at start-up.
    /// </summary>
    public virtual void RefreshResources()
    {
        DateTime last = Settings.LastResourceUpdate;
        DateTime now = DateTime.Now;
        if (last == DateTime.MinValue || last > now || now.Subtract(last).TotalDays > 7d)
        {
            TaskExtensions.Forget(UpdateResourcesAsync(CancellationToken.None));
        }
    }

    /// <summary>
    /// Brings the resource files up to date; true when there was an update.
    /// </summary>
    public async Task<bool> UpdateResourcesAsync(CancellationToken cancellationToken)
    {
        if (isUpdating)
        {
            throw new InvalidOperationException("An update is already running");
        }
        isUpdating = true;
        try
        {
            bool updated = await new SyncManager(AppHost.FilesDirectory, AppHost.AppVersion).SynchronizeAsync(cancellationToken);
            Settings.LastResourceUpdate = DateTime.Now;
            Settings.Save();
            return updated;
        }
        finally
        {
            isUpdating = false;
        }
    }

    public virtual bool CanHandle(string path)
    {
        return false;
    }

    /// <summary>
    /// Called when a vehicle session starts or ends: what was kept for the previous vehicle is stale.
    /// </summary>
    protected virtual void OnSessionStarted()
    {
    }

    /// <summary>
    /// The in-process interface of the demo vehicle.
    /// </summary>
    protected abstract IEcuSession CreateInterface(EcuProvider provider);

    protected void RaiseStatusChanged(TimeoutEventArgs args)
    {
        StatusChanged?.Invoke(this, args);
    }

    /// <summary>
    /// The transport lost the interface: inside a batch this waits for the outermost EndBatch.
    /// </summary>
    void HandleTransportChanged(object sender, EventArgs e)
    {
        if (batchCount > 0)
        {
            stateChangePending = true;
            return;
        }
        RaiseStateChanged();
    }

    void RaiseStateChanged()
    {
        if (HasInterface)
        {
            try
            {
                Disconnect();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }
        StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
