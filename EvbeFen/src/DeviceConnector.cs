/*
 * Collects the names of devices that can be connected (USB devices matched by vendor and product
 * id, bonded Bluetooth devices whose names carry a fixed prefix, and a saved list of BLE devices)
 * and turns a chosen name back into a transport. Each name carries a type prefix ("USB:", "BT:",
 * "WIFI:"), which FetchAsync uses to pick the transport class. Only one transport is held at a
 * time: FetchAsync sets isOpen and Flush clears it. Disconnects or stream errors from the
 * transport are forwarded through the Changed event. BLE scans feed a caller callback, and the
 * saved device list is kept in a JSON file that is reloaded in the constructor and rewritten on
 * every add, remove or rename.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using EvbeFen.Android;
using Newtonsoft.Json;

/// <summary>
/// StoreProvider implementation that lists devices over three transports and opens one of them at a
/// time.
/// </summary>
internal class DeviceConnector : StoreProvider
{
    private const string DevicePrefix = "LANSAVEX-";

    /// <summary>
    /// USB devices are matched when their vendor id equals this and their product id is either of
    /// the two ids below.
    /// </summary>
    private const ushort UsbVendorId = 0x2BD7;
    private const ushort UsbProductId1 = 1;
    private const ushort UsbProductId2 = 2;

    /// <summary>
    /// Equal to 224, the value FetchAsync passes when it opens an L2CAP connection.
    /// </summary>
    private const ushort L2capPsm = 0xE0;

    private readonly Android.Content.Context context;
    private readonly Android.Hardware.Usb.UsbManager usbManager;
    
    /// <summary>
    /// Set by FetchAsync and cleared by Flush, so a second FetchAsync without a Flush in between
    /// throws.
    /// </summary>
    private bool isOpen;

    private Transport2 transport;

    /// <summary>
    /// BLE scans are filtered to advertisers of this service UUID.
    /// </summary>
    private readonly Android.OS.ParcelUuid serviceUuid = Android.OS.ParcelUuid.FromString("0000dc25-7e54-005e-0000-822d9b7819e0");

    /// <summary>
    /// In-memory copy of the saved BLE devices; every change to it is followed by SaveKnownDevices
    /// so the file stays in step.
    /// </summary>
    private readonly List<EvbeFen.Android.BleDevice> knownDevices = new List<EvbeFen.Android.BleDevice>();
    private string bleDevicesPath;

    public override bool IsReady => isOpen;

    /// <summary>
    /// A scan is in progress exactly while an adapter is stored, which StartScan sets and StopScan
    /// clears.
    /// </summary>
    public bool IsScanning => scanCallback != null;

    private ScanCallbackAdapter scanCallback;

    public override event EventHandler Changed
    {
        // Lock-free subscribe: the combined delegate is stored only if changedHandler still holds
        // the value read, otherwise another thread changed it in the meantime and the loop retries
        // with the new value.
        add
        {
            EventHandler initialHandler;
            EventHandler computedHandler;

            do
            {
                initialHandler = changedHandler;
                computedHandler = (EventHandler)Delegate.Combine(initialHandler, value);
            }

            while (initialHandler != System.Threading.Interlocked.CompareExchange(ref changedHandler, computedHandler, initialHandler));
        }

        // Same compare-and-swap retry as add, using Delegate.Remove so concurrent unsubscribes are
        // not lost.
        remove
        {
            EventHandler initialHandler;
            EventHandler computedHandler;

            do
            {
                initialHandler = changedHandler;
                computedHandler = (EventHandler)Delegate.Remove(initialHandler, value);
            }

            while (initialHandler != System.Threading.Interlocked.CompareExchange(ref changedHandler, computedHandler, initialHandler));
        }
    }

    private EventHandler changedHandler;

    /// <summary>
    /// Both arguments are required; the constructor also needs the USB system service and reads any
    /// saved device file straight away.
    /// </summary>
    public DeviceConnector(Context contextArg, string bleDevicesPath)
    {
        if (contextArg == null)
        {
            throw new System.ArgumentNullException("contextArg");
        }


        context = contextArg;
        this.bleDevicesPath = bleDevicesPath ?? throw new System.ArgumentNullException("bleDevicesPath");


        Android.Hardware.Usb.UsbManager manager = (Android.Hardware.Usb.UsbManager)context.GetSystemService(Android.Content.Context.UsbService);

        if (manager == null)
        {
            throw new Exception("Unable to get UsbManager from context!");
        }

        usbManager = manager;

        LoadKnownDevices();
    }

    /// <summary>
    /// Builds the list in a fixed order: USB names, then bonded Bluetooth names, then saved BLE
    /// names. With Bluetooth unavailable, only the Bluetooth part is skipped.
    /// </summary>
    public override string[] ListNames()
    {
        List<string> names = new List<string>();
        // USB DETECTION //
        UsbDevice[] firstDevices = UsbBulkChannel.FindDevicesByIds(context, UsbVendorId, UsbProductId1);
        UsbDevice[] secondDevices = UsbBulkChannel.FindDevicesByIds(context, UsbVendorId, UsbProductId2);
        // Devices with either product id are merged into one array so both kinds are listed under
        // the same "USB:" prefix.
        UsbDevice[] usbDevices = Enumerable.ToArray(Enumerable.Concat(firstDevices, secondDevices));
        UsbDevice[] source = usbDevices;
        foreach (UsbDevice usbDevice in source)
        {
            if (usbDevice.DeviceName != null)
            {
                names.Add("USB:" + usbDevice.DeviceName);
            }
            else
            {
                Trace.TraceError("Null USB device name??");
            }
        }
        // BT DETECTION PREP //
        BluetoothManager bluetoothManager = (BluetoothManager)this.context.GetSystemService(Context.BluetoothService);
        BluetoothAdapter bluetoothAdapter = (bluetoothManager != null) ? bluetoothManager.Adapter : null;
        // BT DETECTION //
        if (bluetoothAdapter != null)
        {
            System.Collections.Generic.ICollection<Android.Bluetooth.BluetoothDevice> bondedDevices = bluetoothAdapter.BondedDevices;
            if (bondedDevices != null)
            {
                foreach (Android.Bluetooth.BluetoothDevice bondedDevice in bondedDevices)
                {
                    // Ordinal-like prefix check with the invariant culture; unnamed bonded devices
                    // are skipped instead of throwing.
                    if (bondedDevice.Name != null && bondedDevice.Name.StartsWith("LANSAVEX-", StringComparison.InvariantCulture))
                    {
                        names.Add("BT:" + bondedDevice.Name);
                    }
                }
            }
        }

        // Saved BLE devices are listed by name alone, so FetchAsync resolves them again by name to
        // get their address.
        names.AddRange(knownDevices.Select(d => "WIFI:" + d.Name));
        return names.ToArray();
    }

    /// <summary>
    /// Completes synchronously: the transport is built here and returned through an
    /// already-finished Task. For example "BT:LANSAVEX-01" strips the 3-character prefix and opens
    /// a SocketConnection for "LANSAVEX-01".
    /// </summary>
    public override Task<Transport2> FetchAsync(string name)
    {
        if (isOpen)
        {
            throw new Exception("A device has already been opened");
        }

        if (name.StartsWith("USB:", StringComparison.Ordinal))
        {
            // Drops the 4-character "USB:" prefix, leaving the system device name that ListNames
            // added.
            string deviceName = name[4..];


            Android.Hardware.Usb.UsbDevice usbDevice = UsbBulkChannel.FindDeviceByName(context, deviceName);

            UsbDeviceReader reader = new UsbDeviceReader(usbManager, usbDevice);
            // The transport's error event is routed to OnTransportChanged so subscribers of
            // Changed learn of it.
            reader.StreamError += OnTransportChanged;

            transport = reader;
        }
        else if (name.StartsWith("BT:", StringComparison.Ordinal))
        {
            string deviceName = name[3..];


            SocketConnection connection = new SocketConnection(context, deviceName);
            connection.Disconnected += OnTransportChanged;

            transport = connection;
        }
        else if (name.StartsWith("WIFI:", StringComparison.Ordinal))
        {
            string deviceName = name[5..];
            // The first saved device whose name matches is used; a name that was renamed or
            // removed since listing fails here.
            EvbeFen.Android.BleDevice bleDevice = knownDevices.FirstOrDefault(d => d.Name == deviceName);

            if (bleDevice == null)
            {
                throw new Exception("Unable to find BLE device");
            }

            L2capSocketConnection connection = new L2capSocketConnection(context, bleDevice.Address, 224);
            connection.Disconnected += OnTransportChanged;

            transport = connection;
        }
        else
        {
            throw new Exception("Unknown device type");
        }

        // Set only after a transport was built, so an unknown prefix or a missing BLE device
        // leaves the connector closed.
        isOpen = true;

        return Task.FromResult(transport);
    }

    public override void Open()
    {
    }

    public override void Close()
    {
    }

    /// <summary>
    /// Releases the held transport reference and marks the connector closed so FetchAsync can be
    /// called again; calling it while closed throws.
    /// </summary>
    public override void Flush()
    {
        if (!isOpen)
        {
            throw new Exception("An ECU hasn't been opened");
        }
        transport = null;

        isOpen = false;
    }

    /// <summary>
    /// Throws if a scan is already running. The scanner is fetched before scanCallback is assigned,
    /// so a disabled or missing adapter leaves IsScanning false.
    /// </summary>
    public void StartScan(EvbeFen.Android.BleScanCallback callback)
    {
        if (scanCallback != null)
        {
            throw new InvalidOperationException("A BLE scan is already in operation");
        }

        ScanFilter filter = new ScanFilter.Builder()
            .SetServiceUuid(serviceUuid)
            .Build();

        Android.Bluetooth.LE.BluetoothLeScanner scanner = GetScanner();


        // A new adapter per scan also gives a fresh set of seen addresses, so a device found in an
        // earlier scan is reported again.
        scanCallback = new ScanCallbackAdapter(callback);


        var filters = new List<ScanFilter>(1) { filter };

        ScanSettings settings = new ScanSettings.Builder().Build();

        scanner.StartScan(filters, settings, scanCallback);
    }

    public void StopScan()
    {
        if (scanCallback == null)
        {
            throw new InvalidOperationException("No BLE scan is in operation");
        }

        // Uses the non-throwing lookup so a scan can still be ended, and IsScanning reset, after
        // Bluetooth has been turned off.
        Android.Bluetooth.LE.BluetoothLeScanner scanner = GetScannerOrNull();

        scanner?.StopScan(scanCallback);


        scanCallback = null;
    }

    /// <summary>
    /// Duplicates are ignored by the list's equality check, and the file is written only when the
    /// list actually changed.
    /// </summary>
    public void AddKnownDevice(EvbeFen.Android.BleDevice device)
    {
        if (knownDevices.Contains(device))
        {
            return;
        }

        knownDevices.Add(device);
        SaveKnownDevices();
    }

    public void RemoveKnownDevice(EvbeFen.Android.BleDevice device)
    {
        if (!knownDevices.Contains(device))
        {
            return;
        }

        knownDevices.Remove(device);
        SaveKnownDevices();
    }

    /// <summary>
    /// Every entry with the old name is replaced by a new device that keeps its address. The file
    /// is rewritten even when nothing matched.
    /// </summary>
    public void RenameKnownDevice(string oldName, string newName)
    {
        for (int index = 0; index < knownDevices.Count; index++)
        {
            EvbeFen.Android.BleDevice device = knownDevices[index];

            if (device.Name == oldName)
            {
                knownDevices[index] = new EvbeFen.Android.BleDevice(newName, device.Address);
            }
        }

        SaveKnownDevices();
    }

    /// <summary>
    /// Returns a copy, so callers cannot alter the list without going through the methods that save
    /// it.
    /// </summary>
    public EvbeFen.Android.BleDevice[] GetKnownDevices()
    {
        return knownDevices.ToArray();
    }

    /// <summary>
    /// Sets a static flag on L2capSocketConnection; it affects every instance of that class, not
    /// just this connector's transport.
    /// </summary>
    public override void OnOpened()
    {
        L2capSocketConnection.Silent = true;
    }

    public override void OnClosed()
    {
        L2capSocketConnection.Silent = false;
    }

    /// <summary>
    /// Returns null in the same cases where GetScanner throws.
    /// </summary>
    private Android.Bluetooth.LE.BluetoothLeScanner GetScannerOrNull()
    {
        Android.Bluetooth.BluetoothManager bluetoothManager =
            (Android.Bluetooth.BluetoothManager)context.GetSystemService(Context.BluetoothService);

        Android.Bluetooth.BluetoothAdapter adapter = bluetoothManager?.Adapter;

        if (adapter == null)
        {
            return null;
        }

        if (!adapter.IsEnabled)
        {
            return null;
        }

        return adapter.BluetoothLeScanner;
    }

    private Android.Bluetooth.LE.BluetoothLeScanner GetScanner()
    {
        Android.Bluetooth.BluetoothManager bluetoothManager =
            (Android.Bluetooth.BluetoothManager)context.GetSystemService(Context.BluetoothService);

        Android.Bluetooth.BluetoothAdapter adapter = bluetoothManager?.Adapter;

        if (adapter == null)
        {
            throw new Exception("Unable to start BLE scan");
        }

        if (!adapter.IsEnabled)
        {
            throw new Exception("Bluetooth is disabled");
        }

        if (adapter.BluetoothLeScanner is not { } scanner)
        {
            throw new Exception("Unable to get the BluetoothLeScanner from BluetoothAdapter");
        }

        return scanner;
    }

    /// <summary>
    /// A missing file leaves the list empty. Otherwise the file's contents replace the list.
    /// </summary>
    private void LoadKnownDevices()
    {
        if (!File.Exists(bleDevicesPath))
        {
            return;
        }

        string json = File.ReadAllText(bleDevicesPath);

        DeviceStore store = JsonConvert.DeserializeObject<DeviceStore>(json);


        knownDevices.Clear();
        knownDevices.AddRange(store.KnownDevices);
    }

    private void SaveKnownDevices()
    {
        var store = new DeviceStore
        {
            KnownDevices = knownDevices.ToArray()
        };

        // The JSON holds one property, "bleKnownDevices", with the device array.
        string json = JsonConvert.SerializeObject(store);


        File.WriteAllText(bleDevicesPath, json);
    }

    private void OnTransportChanged(object sender, EventArgs e)
    {
        // Reads the delegate once into a local so a concurrent unsubscribe between the null check
        // and the call cannot leave it null.
        EventHandler handler = changedHandler;

        if (handler == null)
        {
            return;
        }

        // Raised with this connector as sender and null event args, whichever transport reported
        // the change.
        handler(this, null);
    }

    /// <summary>
    /// A <see cref="Android.Bluetooth.LE.ScanCallback"/> implementation allowing us to pass results back through
    /// a <see cref="EvbeFen.Android.BleScanCallback"/> passed into the constructor
    /// </summary>
    private class ScanCallbackAdapter : Android.Bluetooth.LE.ScanCallback
    {
        private readonly EvbeFen.Android.BleScanCallback callback;

        // protect user from finding device more than once
        private System.Collections.Generic.HashSet<string> seenAddresses =
            new System.Collections.Generic.HashSet<string>();


        public ScanCallbackAdapter(EvbeFen.Android.BleScanCallback callback)
        {
            this.callback = callback;
        }


        public override void OnBatchScanResults(System.Collections.Generic.IList<Android.Bluetooth.LE.ScanResult> results)
        {
            foreach (Android.Bluetooth.LE.ScanResult result in results)
            {
                if (result.Device == null)
                {
                    continue;
                }

                ReportDevice(result.Device);
            }
        }

        public override void OnScanResult(Android.Bluetooth.LE.ScanCallbackType callbackType, Android.Bluetooth.LE.ScanResult result)
        {
            if (result == null || result.Device == null)
            {
                return;
            }

            ReportDevice(result.Device);
        }

        /// <summary>
        /// Devices without a name or address are dropped, and each address is passed to the
        /// callback at most once per scan.
        /// </summary>
        private void ReportDevice(Android.Bluetooth.BluetoothDevice device)
        {
            if (device.Name == null || device.Address == null)
            {
                return;
            }

            if (this.seenAddresses.Contains(device.Address))
            {
                return;
            }

            this.seenAddresses.Add(device.Address);

            this.callback(new EvbeFen.Android.BleDevice(device.Name, device.Address));
        }
    }

    /// <summary>
    /// JSON shape of the saved file. The array starts empty so a new store serializes as an empty
    /// list.
    /// </summary>
    private class DeviceStore
    {
        [Newtonsoft.Json.JsonProperty("bleKnownDevices")]
        public EvbeFen.Android.BleDevice[] KnownDevices
        {
            get { return knownDevices; }
            set { knownDevices = value; }
        }

        private EvbeFen.Android.BleDevice[] knownDevices = new EvbeFen.Android.BleDevice[0];
    }
}
