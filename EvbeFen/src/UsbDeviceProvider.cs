using System;
using System.Collections.Generic;
using System.Linq;

// USB
using Android.Hardware.Usb;
using Android.Content;

/// <summary>
/// Lists USB and paired Bluetooth adapters as prefixed ids and opens a single SecureChannel at a
/// time.
/// </summary>
class UsbDeviceProvider : ChannelBase
{
    private const string DevicePrefix = "LANSAVEX-";
    private const UInt16 VendorId = 0x2bd7;
    private const UInt16 ProductIdA = 1;
    private const UInt16 ProductIdB = 2;

    // Requred Android Objects
    private readonly Context context;
    private readonly UsbManager usbManager;

    /// <summary>
    /// Internal connected state of external device.
    /// </summary>
    private bool connected;

    /// <summary>
    /// Active stream on connected device.
    /// </summary>
    private SecureChannel stream;

    /// <summary>
    /// Returns true, if connected to an external data source.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            return connected;
        }
    }

    public override event EventHandler StateChanged;

    public UsbDeviceProvider (Context c)
    {
        if (c == null) throw new ArgumentNullException (ResourceText.GetString (838936));
        context = c;
        // The cast throws if the returned service is not a UsbManager.
        usbManager = (UsbManager) context.GetSystemService (ResourceText.GetString (838928));
    }

    /// <summary>
    /// Enumarate all compatible devices
    /// </summary>
    /// <returns></returns>
    public override string[] GetNames ()
    {
        // Enumerate connected devices
        var names = new List<string> ();
        UsbDevice[] devices;
        UsbDevice device;

        // Read all connected devices
        var devicesA = UsbDeviceSession.FindDevices (context, VendorId, ProductIdA);
        var devicesB = UsbDeviceSession.FindDevices (context, VendorId, ProductIdB);
        // Devices from both product ids are merged into one list, and ToArray never yields null,
        // so the following null check always passes.
        var allDevices = devicesA.Concat (devicesB);

        devices = allDevices.ToArray ();

        if (devices != null)
        {
            for (int index = 0; index < devices.Length; index++)
            {
                device = devices [index];

                // Nameless USB devices are traced and left out, because an id cannot be built
                // without a name.
                if (device.DeviceName != null)
                    names.Add (ResourceText.GetString (838932) + device.DeviceName);
                else
                    System.Diagnostics.Trace.TraceError (ResourceText.GetString (838923));
            }
        }

        // Read all bonded (PAIRED) bluetooth devices
        var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
        // A device with no Bluetooth adapter still returns the USB entries.
        if (adapter == null)
        {
            System.Diagnostics.Trace.TraceWarning (ResourceText.GetString (848538));
        }
        else
        {
            var bondedDevices = adapter.BondedDevices;
            if (bondedDevices != null)
            {
                foreach (var bondedDevice in bondedDevices)
                {
                    if (bondedDevice.Name != null)
                    {
                        // Only paired devices whose name starts with the configured prefix are
                        // listed, and the comparison is culture-independent.
                        if (bondedDevice.Name.StartsWith (ResourceText.GetString (848630), StringComparison.InvariantCulture))
                            names.Add (ResourceText.GetString (848621) + bondedDevice.Name);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError (ResourceText.GetString (848614));
                    }
                }
            }
            else
            {
                System.Diagnostics.Trace.TraceError (ResourceText.GetString (848581));
            }
        }


        // Make available
        return names.ToArray ();
    }

    /// <summary>
    /// Connects to the external data source.
    /// </summary>
    /// <param name="id">Identifier of the device to connect to.</param>
    /// <returns>Instance to a continually open data stream.</returns>
    public override SecureChannel Open (string id)
    {
        // A second Open without a Close throws, because only one channel is held at a time.
        if (connected) throw new Exception (ResourceText.GetString (848498));

        Transport2 device;

        // The id is expected in the form produced by GetNames. The USB prefix and the Bluetooth
        // prefix are cut off to recover the device name. A null id throws here.
        if (id.StartsWith (ResourceText.GetString (838932), StringComparison.Ordinal))
        {
            // Extract the enumerated USB device information.
            var deviceName = id.Substring (ResourceText.GetString (838932).Length);
            var usbDevice = UsbDeviceSession.FindDevice (context, deviceName);

            // Create the object to trnsfer the data
            var usbConnection = new UsbSerialConnection (usbManager, usbDevice);
            // Failure and disconnect events from either transport are turned into StateChanged,
            // but connected stays true until Close is called.
            usbConnection.ConnectionFailed += OnConnectionStateChanged;
            device = usbConnection;
        }
        else if (id.StartsWith(ResourceText.GetString (848621), StringComparison.Ordinal))
        {
            var bluetoothConnection = new BluetoothSerialConnection(id.Substring(ResourceText.GetString (848621).Length));
            bluetoothConnection.Disconnected += OnConnectionStateChanged;
            device = bluetoothConnection;
        }
        else
        {
            throw new Exception(ResourceText.GetString (848454));
        }

        // The flag is set only after the channel is built, so if construction throws the provider
        // stays closed.
        stream = new SecureChannel(device);
        connected = true;

        return stream;
    }

    public override void Start() { }

    public override void Stop() { }

    // Close external device connection.
    public override void Close()
    {
        // Close only drops the references and does not close the channel itself.
        if (!connected) throw new Exception(ResourceText.GetString (848408));

        stream = null;
        connected = false;
    }

    /// <summary>
    /// Called on a data event change to external device.
    /// </summary>
    private void OnConnectionStateChanged(object sender, EventArgs e)
    {
        var handler = StateChanged;
        if (handler == null) return;
        // Listeners receive null rather than EventArgs.Empty, so handlers must not rely on the
        // args.
        handler(this, null);
    }
}
