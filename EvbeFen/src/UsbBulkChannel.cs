/*
 * Opens an Android USB device that has a communications-class interface and a CDC data interface,
 * then moves bytes over the data interface's bulk endpoints. Static helpers list the attached
 * devices through the UsbManager and filter them by vendor and product id or by device name. Open
 * must succeed before Read or Write can be used. Open resolves the endpoints, claims both
 * interfaces and stores the connection, which Close then closes and clears. Read and Write share
 * the buffer validation and use ReadTimeout and WriteTimeout in milliseconds.
 */
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using System;
using System.IO;
using System.Linq;

internal class UsbBulkChannel
{
    private readonly UsbManager _manager;
    private readonly UsbDevice _device;
    /// <summary>
    /// Null until Open succeeds and null again after Close; Read and Write check this field rather
    /// than IsOpen.
    /// </summary>
    private UsbDeviceConnection _connection;
    /// <summary>
    /// Taken as endpoint 0 of the communications-class interface, without checking its direction or
    /// type.
    /// </summary>
    private UsbEndpoint _controlEndpoint;
    private UsbEndpoint _dataOutEndpoint;
    private UsbEndpoint _dataInEndpoint;

    /// <summary>
    /// Read treats a ReadTimeout of this value as waiting with no time limit.
    /// </summary>
    public const int NoTimeout = 0;

    public bool IsOpen { get; private set; }
    public int ReadTimeout { get; set; }
    public int WriteTimeout { get; set; }

    public UsbBulkChannel(UsbManager manager, UsbDevice device)
    {
        _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        _device = device ?? throw new ArgumentNullException(nameof(device));
    }

    public void Open()
    {
        if (IsOpen) throw new InvalidOperationException("Device is already open.");

        if (!_manager.HasPermission(_device))
            throw new UnauthorizedAccessException("Need USB permission to open device.");

        // The interfaces and endpoints are resolved before the connection is opened, so a missing
        // one throws IOException and leaves no connection to close.
        UsbInterface controlInterface = FindInterface(_device, UsbClass.Comm);
        _controlEndpoint = controlInterface.GetEndpoint(0);

        UsbInterface dataInterface = FindInterface(_device, UsbClass.CdcData);
        _dataOutEndpoint = GetEndpoint(dataInterface, UsbAddressing.Out);
        _dataInEndpoint = GetEndpoint(dataInterface, UsbAddressing.In);

        UsbDeviceConnection connection = _manager.OpenDevice(_device);
        // Passing true as the force flag lets Android detach a kernel driver bound to the
        // interface. Both claims are attempted before either result is checked.
        bool controlClaimed = connection.ClaimInterface(controlInterface, true);
        bool dataClaimed = connection.ClaimInterface(dataInterface, true);
        if (!controlClaimed || !dataClaimed)
        {
            connection.Close();
            throw new IOException("Could not claim interface.");
        }

        // The connection is stored only after both claims succeed, so a failed Open leaves the
        // object closed and Open can be called again.
        _connection = connection;
        IsOpen = true;
    }

    public void Close()
    {
        if (!IsOpen) throw new InvalidOperationException("Device is not open.");

        _connection.Close();

        IsOpen = false;
        _connection = null;
    }

    public int Read(byte[] buffer, int offset, int length)
    {
        ValidateBufferAndOffsetLength(buffer, offset, length);

        var connection = _connection ?? throw new InvalidOperationException("Device not open");

        int bytesRead;

        // With a timeout of 0, zero-timeout transfers repeat until one returns a nonzero count, so
        // a zero-length result never reaches the caller.
        if (ReadTimeout == 0)
        {
            // Blocking call until data available or error
            do
            {
                bytesRead = connection.BulkTransfer(_dataInEndpoint, buffer, offset, length, 0);
            }
            while (bytesRead == 0);
        }
        else
        {
            // Each transfer waits up to ReadTimeout, and zero-byte results retry until the total
            // uptime since this point reaches ReadTimeout. For example, with 500 ms the loop stops
            // once 500 ms have passed and returns 0.
            long startTime = SystemClock.UptimeMillis();

            while (true)
            {
                bytesRead = connection.BulkTransfer(_dataInEndpoint, buffer, offset, length, ReadTimeout);

                if (bytesRead != 0)
                    break;

                // Check timeout elapsed
                var elapsed = SystemClock.UptimeMillis() - startTime;
                if (elapsed >= ReadTimeout)
                    break;
            }
        }

        // A negative count means the transfer failed. IsOpen is checked to tell a channel that was
        // closed during the read apart from other errors.
        if (bytesRead < 0)
        {
            if (!IsOpen)
                throw new IOException("Device is not open");

            throw new IOException("Error reading from device");
        }

        return bytesRead;
    }


    public void Write(byte[] buffer, int offset, int length)
    {
        ValidateBufferAndOffsetLength(buffer, offset, length);

        var connection = _connection ?? throw new InvalidOperationException("Device not open");

        int bytesWritten;

        // Repeats until every byte is sent, moving offset forward by each partial count. For
        // example, if 100 bytes are requested and the first transfer sends 64, the next transfer
        // starts at offset+64 with 36 bytes left.
        while (length > 0)
        {
            bytesWritten = connection.BulkTransfer(_dataOutEndpoint, buffer, offset, length, WriteTimeout);

            if (bytesWritten < 0)
                throw new IOException("Error writing to device");

            offset += bytesWritten;
            length -= bytesWritten;
        }
    }

    /// <summary>
    /// An offset equal to buffer.Length is accepted when length is 0, which is an empty range at
    /// the end. A 10-byte buffer with offset 8 and length 3 is rejected because 8 + 3 = 11 &gt; 10.
    /// </summary>
    private void ValidateBufferAndOffsetLength(byte[] buffer, int offset, int length)
    {
        if (buffer == null)
            throw new ArgumentNullException(nameof(buffer));
        if (offset < 0 || offset > buffer.Length)
            throw new ArgumentOutOfRangeException(nameof(offset));
        if (length < 0 || offset + length > buffer.Length)
            throw new ArgumentOutOfRangeException(nameof(length));
    }

    public static UsbDevice[] ListDevices(Context context)
    {
        // Returns an empty array when the system service is not available as a UsbManager.
        var manager = (UsbManager)context.GetSystemService(Context.UsbService);
        if (manager == null)
            return new UsbDevice[0];

        return manager.DeviceList.Select(entry => entry.Value).ToArray();
    }

    public static UsbDevice[] FindDevicesByIds(Context context, ushort vendorId, ushort productId)
    {
        var vid = vendorId;
        var pid = productId;

        return ListDevices(context)
            .Where(device => device.VendorId == vid && device.ProductId == pid)
            .ToArray();
    }

    public static UsbDevice FindDeviceByName(Context context, string deviceName)
    {
        // SingleOrDefault returns null when no device has this name and throws
        // InvalidOperationException when more than one does.
        return ListDevices(context).SingleOrDefault(device => device.DeviceName == deviceName);
    }

    /// <summary>
    /// Returns the first interface with a matching class, checked in index order.
    /// </summary>
    private static UsbInterface FindInterface(UsbDevice device, UsbClass interfaceClass)
    {
        for (int i = 0; i < device.InterfaceCount; i++)
        {
            UsbInterface iface = device.GetInterface(i);
            if (iface.InterfaceClass == interfaceClass)
                return iface;
        }
        throw new IOException("Interface not found.");
    }

    /// <summary>
    /// Returns the first endpoint with the requested direction, whatever its transfer type.
    /// </summary>
    private static UsbEndpoint GetEndpoint(UsbInterface iface, UsbAddressing direction)
    {
        for (int i = 0; i < iface.EndpointCount; i++)
        {
            UsbEndpoint endpoint = iface.GetEndpoint(i);
            if (endpoint.Direction == direction)
                return endpoint;
        }
        throw new IOException("Endpoint not found.");
    }
}
