using System;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

internal class UsbDeviceSession
{
    private readonly UsbManager usbManager;
    private readonly UsbDevice usbDevice;
    private UsbDeviceConnection connection;
    private UsbEndpoint interruptEndpoint;
    private UsbEndpoint writeEndpoint;
    private UsbEndpoint readEndpoint;
    public const int NoFlags = 0;
    private bool isOpen;
    private int readTimeout = NoFlags;
    private int writeTimeout = NoFlags;

	/// <summary>
	/// Gets a value indicating whether this instance is connected.
	/// </summary>
	/// <value><c>true</c> if this instance is connected; otherwise, <c>false</c>.</value>
    public bool IsOpen
    {
        get { return isOpen; }
        private set
        {
            isOpen = value;
        }
    }
	/// <summary>
	/// Gets or sets the read timeout.
	/// </summary>
	/// <value>The read timeout.</value>
    public int ReadTimeout
    {
        get { return readTimeout; }
		set
        {
            readTimeout = value;
        }
    }
	/// <summary>
	/// Gets or sets the write timeout.
	/// </summary>
	/// <value>The write timeout.</value>
    public int WriteTimeout
    {
        get { return writeTimeout; }
		set
        {
            writeTimeout = value;
        }
    }

	/// <summary>
	/// Initializes a new instance of the <see cref="UsbDeviceSession"/> class.
	/// </summary>
	/// <param name="manager">usbManager. Get UsbManager with (UsbManager) Context.GetSystemService(Context.UsbService)</param>
	/// <param name="device">from deviceList</param>
    public UsbDeviceSession(UsbManager manager, UsbDevice device)
    {
        if (manager == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(848715));
        }
        usbManager = manager;
        if (device == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(848707));
        }
        usbDevice = device;
    }
	/// <summary>
	/// Open the serial device
	/// </summary>
	/// <exception cref="System.InvalidOperationException">if device is allready open</exception>
	/// <exception cref="System.UnauthorizedAccessException">device permission denied</exception>
	/// <exception cref="System.IO.IOException">other Exceptions</exception>
    public void Open()
    {
        if (IsOpen)
        {
            throw new InvalidOperationException(ResourceText.GetString(848696));
        }
        if (!usbManager.HasPermission(usbDevice))
        {
            throw new UnauthorizedAccessException(ResourceText.GetString(848682));
        }

        // FindInterface throws IOException when the class is absent, which Open passes on as its
        // documented I/O failure.
        UsbInterface usbControllIf = FindInterface(usbDevice, UsbClass.Comm);
        interruptEndpoint = usbControllIf.GetEndpoint(0);
        UsbInterface usbIf = FindInterface(usbDevice, UsbClass.CdcData); // Data Interface
        UsbDeviceConnection usbConnection = usbManager.OpenDevice(usbDevice);
        writeEndpoint = FindEndpoint(usbIf, UsbAddressing.Out);

        // Both interfaces are claimed with force set to true, which detaches any kernel driver
        // bound to them. Both calls run before either result is checked.
        bool controlClaimed = usbConnection.ClaimInterface(usbControllIf, true);
        bool forceClaim = usbConnection.ClaimInterface(usbIf, true);
        if (controlClaimed)
        {
            readEndpoint = FindEndpoint(usbIf, UsbAddressing.In);
            if (forceClaim)
            {
                // The connection is stored only on full success, so Read and Write see null and
                // throw InvalidOperationException for a session that never opened.
                connection = usbConnection;
                IsOpen = true;
                return;
            }
        }

        // Any failed claim closes the freshly opened connection before throwing, so a failed Open
        // leaves the session closed and can be retried.
        usbConnection.Close();
        throw new IOException(ResourceText.GetString(848115));
    }

	/// <summary>
	/// Close the serial device.
	/// </summary>
	/// <exception cref="System.InvalidOperationException">if device is allready closed</exception>
    public void Close()
    {
        if (!IsOpen)
        {
            throw new InvalidOperationException(ResourceText.GetString(848084));
        }
        connection.Close();
        // Clearing the field makes later Read and Write calls throw InvalidOperationException, not
        // use a closed connection.
        connection = null;
        IsOpen = false;
    }
	/// <summary>
	/// Read from serial device
	/// </summary>
	/// <returns>The number of bytes read.</returns>
	/// <param name="buffer">buffer must have size of max USB Packet Size (get with GetMaxPacketSize())</param>
	/// <param name="offset">This parameter is deprecated and has no effect since API level 12. Read operation is always performed at the beginning of buffer.</param>
	/// <param name="length">length of packet to read (must be lower or equal to max USB Packet Size)</param>
	/// <exception cref="System.InvalidOperationException">device is not open</exception>
	/// <exception cref="System.IO.IOException">read error.</exception>
    public int Read(byte[] buffer, int offset, int length)
    {
        CheckArguments(buffer, offset, length);
        // The reference is copied so the null check and the transfers all use the same connection
        // object, even if Close clears the field meanwhile.
        UsbDeviceConnection usbConnection = connection;
        if (usbConnection == null)
        {
            throw new InvalidOperationException(ResourceText.GetString(848056));
        }

        int readAmount;
        // Zero (NoFlags) means no timeout: the loop below keeps retrying until the transfer
        // returns data or an error.
        if (ReadTimeout != NoFlags)
        {
            // Each attempt can itself block for up to ReadTimeout, so the whole call may run
            // longer than ReadTimeout. With ReadTimeout 500, a first transfer that returns 0 after
            // 500 ms gives an elapsed time of 500 and ends the loop; one that returns 0 after 100
            // ms is retried.
            long previousTimeout = Android.OS.SystemClock.UptimeMillis();
            long timeout;
            do
            {
                readAmount = usbConnection.BulkTransfer(readEndpoint, buffer, offset, length, ReadTimeout);
                timeout = Android.OS.SystemClock.UptimeMillis() - previousTimeout;
            }
            while (readAmount == 0 && timeout < ReadTimeout);
        }
        else
        {
            // A zero-byte transfer is not treated as data, so this loop only returns a positive
            // count or a negative error.
            do
            {
                readAmount = usbConnection.BulkTransfer(readEndpoint, buffer, offset, length, NoFlags);
            }
            while (readAmount == 0);
        }

        if (readAmount < 0)
        {
            // IsOpen being false here means Close ran while the read was blocked, which gets a
            // different message from a plain transfer error.
            if (!IsOpen)
            {
                throw new IOException(ResourceText.GetString(848043));
            }
            throw new IOException(ResourceText.GetString(848030));
        }
        return readAmount;
    }
	/// <summary>
	/// Write the specified buffer.
	/// </summary>
	/// <param name="buffer">buffer.</param>
	/// <param name="offset">Offset of the first byte to write.</param>
	/// <param name="length">Length.</param>
	/// <exception cref="System.InvalidOperationException">device is not open</exception>
	/// <exception cref="System.IO.IOException">write error</exception>
    public void Write(byte[] buffer, int offset, int length)
    {
        CheckArguments(buffer, offset, length);
        UsbDeviceConnection usbConnection = connection;
        if (usbConnection == null)
        {
            throw new InvalidOperationException(ResourceText.GetString(848011));
        }
        // The device may accept only part of the data per transfer, so the position moves on by
        // the amount accepted. For 100 bytes with 64 accepted, the next transfer starts at offset
        // 64 with length 36.
        while (length > 0)
        {
            int b = usbConnection.BulkTransfer(writeEndpoint, buffer, offset, length, WriteTimeout);
            if (b < 0)
            {
                throw new IOException(ResourceText.GetString(847994));
            }
            offset += b;
            length -= b;
        }
    }
    private void CheckArguments(byte[] buffer, int offset, int length)
    {
        if (buffer == null) { throw new ArgumentNullException(ResourceText.GetString(847990)); }
        // An offset equal to buffer.Length is allowed so that an empty range at the end passes;
        // for example, a 10-byte buffer with offset 10 and length 0 is valid.
        if (offset < 0 || offset > buffer.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(847983));
        }
        if (length < 0 || offset + length > buffer.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(847972));
        }
    }
	/// <summary>
	/// Returns all attached USB devices
	/// </summary>
	/// <returns>The devices.</returns>
	/// <param name="context">context</param>
    public static UsbDevice[] GetDevices(Context context)
    {
        UsbManager ums = (UsbManager)context.GetSystemService(ResourceText.GetString(847962));
        if (ums == null)
        {
            // An empty array is returned when the service is unavailable, so callers can enumerate
            // without a null check.
            return new UsbDevice[0];
        }
        return ums.DeviceList.Select(pair => pair.Value).ToArray();
    }
	/// <summary>
	/// Return all available serial devices with selected VID and PID
	/// </summary>
	/// <returns>The devices.</returns>
	/// <param name="context">context</param>
	/// <param name="vendorId">vendor id to match</param>
	/// <param name="productId">product id to match</param>
    public static UsbDevice[] FindDevices(Context context, ushort vendorId, ushort productId)
    {
        return GetDevices(context).Where(device => device.VendorId == vendorId && device.ProductId == productId).ToArray();
    }
	/// <summary>
	/// Returns device with selected name, from devices list
	/// </summary>
	/// <returns>The device.</returns>
	/// <param name="context">context</param>
	/// <param name="deviceName">device name</param>
    public static UsbDevice FindDevice(Context context, string deviceName)
    {
        // SingleOrDefault returns null when no device has this name and throws
        // InvalidOperationException if more than one does.
        return GetDevices(context).SingleOrDefault(device => device.DeviceName == deviceName);
    }
	/// <returns>The interface.</returns>
	/// <param name="device">device</param>
	/// <param name="interfaceClass">usbClass</param>
    private static UsbInterface FindInterface(UsbDevice device, UsbClass interfaceClass)
    {
        int interfaceCount = 0;
        while (interfaceCount < device.InterfaceCount)
        {
            UsbInterface usbInterface = device.GetInterface(interfaceCount);
            // The first interface of the requested class is returned; later ones of the same class
            // are ignored.
            if (usbInterface.InterfaceClass == interfaceClass)
            {
                return usbInterface;
            }
            interfaceCount++;
        }
        throw new IOException(ResourceText.GetString(847966));
    }
	/// <returns>The serial interface endpoint.</returns>
	/// <param name="usbIface">Serial interface</param>
	/// <param name="usbAddr">Endpoint address</param>
    private static UsbEndpoint FindEndpoint(UsbInterface usbIface, UsbAddressing usbAddr)
    {
        int endpointCount = 0;
        while (endpointCount < usbIface.EndpointCount)
        {
            UsbEndpoint usbEndpoint = usbIface.GetEndpoint(endpointCount);
            // Only the first endpoint in the given direction is used.
            if (usbEndpoint.Direction == usbAddr)
            {
                return usbEndpoint;
            }
            endpointCount++;
        }
        throw new IOException(ResourceText.GetString(847932));
    }
}
