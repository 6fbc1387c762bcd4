using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

internal abstract partial class VehicleSessionBase<TSettings> where TSettings : EvbeFen.App.SettingsBase
{
    public const string DemoVehicleName = "DEMO";

    bool connectionsStarted;

    /// <summary>
    /// Nesting count for BeginBatch and EndBatch; work deferred while it is above zero runs only
    /// when the outermost EndBatch brings it back to zero.
    /// </summary>
    int batchDepth;

    /// <summary>
    /// When set, the EndBatch call that brings the depth to zero clears it and calls
    /// SuspendForBackground.
    /// </summary>
    bool suspendPending;

    /// <summary>
    /// When set, the EndBatch call that brings the depth to zero clears it, traces a message and
    /// calls RaiseStateChanged, before any pending suspension runs.
    /// </summary>
    bool linkLossPending;

    bool isLoaded;

    bool isInitialised;

    bool isClosed;

    bool deviceDisabled;

    /// <summary>
    /// IsDirty treats a non-null buffer as unsaved data, except while a load is in progress.
    /// </summary>
    MemoryStream buffer;

    TSettings settings;

    ChannelBase vehicleLink;

    bool isInBackground;

    IEcuConnection session;

    LoggingConnection transport;

    string activeKey;

    bool isLoading;

    EcuProfile catalog;

    bool isInitialized;

    IReadOnlyDictionary<EcuDefinition, string> calibrationIds;

    string selectedName;

    IReadOnlyDictionary<EcuDefinition, ImageDescriptor> records;

    ImageDescriptor activeRecord;

    Activatable device;

    string interfaceName;

    string interfaceVersion;

    string interfaceBluetoothVersion;

    string interfaceSerialNumber;

    /// <summary>
    /// Backing delegate for the Changed event, updated only through the compare-and-swap loops in
    /// its accessors.
    /// </summary>
    EventHandler StatusChanged;

    /// <summary>
    /// Backing delegate for the DataChanged event, updated the same lock-free way as the Changed
    /// handler list.
    /// </summary>
    EventHandler<NotificationEventArgs> changedHandler;

    /// <summary>
    /// Comes from the static EcuProfile.GetNames, so it ignores the current settings and link
    /// unless a subclass overrides it.
    /// </summary>
    public virtual IReadOnlyList<string> AvailableModes {
        get {
            return EcuProfile.GetNames();
        }
    }

    protected virtual bool IsCacheEnabled {
        get {
            return true;
        }
    }

    public TSettings Settings {
        get {
            return settings;
        }

        protected set {
            settings = value;
        }
    }

    public ChannelBase Connections {
        get {
            return vehicleLink;
        }

        // The old channel is unsubscribed before the field changes, so it can no longer call
        // HandleStatusChanged; assigning the same instance again leaves exactly one subscription,
        // and assigning null just detaches.
        set {
            if (vehicleLink != null)
            {
                vehicleLink.StateChanged -= new EventHandler(HandleStatusChanged);
            }
            vehicleLink = value;
            if (vehicleLink != null)
            {
                vehicleLink.StateChanged += new EventHandler(HandleStatusChanged);
            }
        }
    }

    public bool IsInBackground {
        get {
            return isInBackground;
        }

        private set {
            isInBackground = value;
        }
    }

    protected IEcuConnection ActiveSession {
        get {
            return session;
        }

        set {
            session = value;
        }
    }

    protected LoggingConnection Transport {
        get {
            return transport;
        }

        set {
            transport = value;
        }
    }

    string ActiveKey {
        get {
            return activeKey;
        }

        set {
            activeKey = value;
        }
    }

    /// <summary>
    /// True only once ActiveSession has been assigned a value.
    /// </summary>
    public bool HasSession {
        get {
            return ActiveSession != null;
        }
    }

    public bool HasDevice {
        get {
            return Device != null;
        }
    }

    /// <summary>
    /// Reads Settings without a null check, so Settings must be assigned before this is used.
    /// </summary>
    public bool IsDemoVehicle {
        get {
            return Settings.DemoVehicle != null;
        }
    }

    public bool IsLoading {
        get {
            return isLoading;
        }

        private set {
            isLoading = value;
        }
    }

    /// <summary>
    /// For example, a non-null buffer while IsLoading is true gives false, and the same buffer
    /// after loading ends gives true.
    /// </summary>
    public bool IsDirty {
        get {
            return IsLoading == false && buffer != null;
        }
    }

    public EcuProfile Catalog {
        get {
            return catalog;
        }

        private set {
            catalog = value;
        }
    }

    public bool IsInitialized {
        get {
            return isInitialized;
        }

        private set {
            isInitialized = value;
        }
    }

    public IReadOnlyDictionary<EcuDefinition, string> CalibrationIds {
        get {
            return calibrationIds;
        }

        private set {
            calibrationIds = value;
        }
    }

    public string SelectedName {
        get {
            return selectedName;
        }

        private set {
            selectedName = value;
        }
    }

    public IReadOnlyDictionary<EcuDefinition, ImageDescriptor> Records {
        get {
            return records;
        }

        private set {
            records = value;
        }
    }

    public ImageDescriptor ActiveRecord {
        get {
            return activeRecord;
        }

        private set {
            activeRecord = value;
        }
    }

    public Activatable Device {
        get {
            return device;
        }

        private set {
            device = value;
        }
    }

    public string InterfaceName {
        get {
            return interfaceName;
        }

        private set {
            interfaceName = value;
        }
    }

    public string InterfaceVersion {
        get {
            return interfaceVersion;
        }

        private set {
            interfaceVersion = value;
        }
    }

    public string InterfaceBluetoothVersion {
        get {
            return interfaceBluetoothVersion;
        }

        private set {
            interfaceBluetoothVersion = value;
        }
    }

    public string InterfaceSerialNumber {
        get {
            return interfaceSerialNumber;
        }

        private set {
            interfaceSerialNumber = value;
        }
    }

    public event EventHandler Changed {
        // Lock-free add: the new handler is combined onto a snapshot, and CompareExchange stores
        // the result only if the field still holds that snapshot; otherwise the loop retries on
        // the newer list, so concurrent subscriptions are not lost.
        add {
            EventHandler current = StatusChanged;
            EventHandler previous;

            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref StatusChanged, combined, previous);
            }
            while (current != previous);
        }

        // Same retry loop as add; Delegate.Remove leaves the list unchanged when the handler was
        // never subscribed.
        remove {
            EventHandler current = StatusChanged;
            EventHandler previous;

            do
            {
                previous = current;
                EventHandler reduced = (EventHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref StatusChanged, reduced, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Mirrors Changed, with the same compare-and-swap loops over changedHandler.
    /// </summary>
    public event EventHandler<NotificationEventArgs> DataChanged {
        add {
            EventHandler<NotificationEventArgs> current = changedHandler;
            EventHandler<NotificationEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<NotificationEventArgs> combined = (EventHandler<NotificationEventArgs>)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref changedHandler, combined, previous);
            }
            while (current != previous);
        }

        remove {
            EventHandler<NotificationEventArgs> current = changedHandler;
            EventHandler<NotificationEventArgs> previous;

            do
            {
                previous = current;
                EventHandler<NotificationEventArgs> reduced = (EventHandler<NotificationEventArgs>)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref changedHandler, reduced, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// In demo mode this returns one fixed resource text and does not query the channel; otherwise
    /// it reads the names from Connections.
    /// </summary>
    public string[] GetAvailableNames()
    {
        if (Settings.DemoVehicle != null)
        {
            return new string[] { ResourceText.GetString(14626) };
        }
        return ReadNames();
    }

    /// <summary>
    /// Needs Connections to be assigned, since the call is made on it directly.
    /// </summary>
    public string[] ReadNames()
    {
        return Connections.GetNames();
    }

    /// <summary>
    /// The count of names accepted by FilterCache.Instance.MatchesPrefix is stored on the closure
    /// before the mapping starts, so it is already in place when NormalizeName runs on each name;
    /// the result keeps the input's length and order, and a null array throws from LINQ.
    /// </summary>
    public static string[] CountAndSelect(string[] names){
        FilterClosure closure = new FilterClosure();
        closure.ActiveFlag = names.Count(FilterCache.Instance.MatchesPrefix);
        return names.Select(closure.NormalizeName).ToArray();
    }

    /// <summary>
    /// Each call must be matched by one EndBatch; deferred work is held until the outermost batch
    /// ends.
    /// </summary>
    public void BeginBatch()
    {
        ++batchDepth;
    }

    /// <summary>
    /// Example: BeginBatch, BeginBatch, EndBatch leaves the depth at 1 and returns at once; the
    /// next EndBatch reaches 0 and runs the pending link-loss notice and then the pending
    /// suspension, whichever flags are set.
    /// </summary>
    public void EndBatch()
    {
        // An EndBatch without a matching BeginBatch throws here, before the count is changed, so
        // the depth never goes negative.
        if (batchDepth == 0)
        {
            throw new InvalidOperationException(ResourceText.GetString(14617));
        }
        batchDepth = batchDepth - 1;
        if (batchDepth != 0)
        {
            return;
        }
        // Link loss is reported before the suspension, so state-change listeners hear about it
        // first.
        if (linkLossPending)
        {
            linkLossPending = false;
            System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16114));
            RaiseStateChanged();
        }
        // The pending flag is cleared before the suspension runs, so one that opens and closes its own
        // batch does not see the same request again.
        if (suspendPending == false)
        {
            return;
        }
        suspendPending = false;
        System.Diagnostics.Trace.TraceInformation(ResourceText.GetString(16076));
        SuspendForBackground();
    }

    /// <summary>
    /// An exception thrown by Open is stored in the returned task and is not thrown to the caller
    /// of OpenAsync.
    /// </summary>
    public Task OpenAsync(string path){
        // Opens the link named by path off the calling thread.
        return Task.Run(() => Open(path));
    }
}
