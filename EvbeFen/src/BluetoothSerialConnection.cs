/*
 * Gives a byte stream over an RFCOMM Bluetooth socket to a paired device, which is found by its
 * name. Open connects, takes the socket's streams and starts a background thread that reads up to
 * 16 KB at a time and raises DataReceived with a new copy of each chunk; Write2 sends bytes on the
 * caller's thread. Close sets the stopping flag before closing the socket, so the read failure
 * this causes is not reported, while any other read failure posts Disconnected through Dispatcher.
 * Open must run before Write2 or Close.
 */
using Android.Bluetooth;
using Java.Util;
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

internal class BluetoothSerialConnection : Transport2
{
    private const string SerialPortServiceUuid = "00001101-0000-1000-8000-00805F9B34FB";
    private const int ConnectAttempts = 1;

    private readonly string address;
    private BluetoothSocket socket;
    private Stream outputStream;
    private Stream inputStream;
    private Thread readerThread;
    private bool stopping;

    public override bool IsConnected
    {
        // This reflects only whether a reader thread exists, set in Open and cleared in Close, not
        // the socket's own state.
        get { return readerThread != null; }
    }

    public override event EventHandler<DataReceivedEventArgs> DataReceived;

    public event EventHandler Disconnected;

    public BluetoothSerialConnection(string address)
    {
        if (String.IsNullOrEmpty(address))
            throw new ArgumentException(ResourceText.GetString2(848888));

        this.address = address;
    }

    public override void Open()
    {
        socket = Connect(address);

        inputStream = socket.InputStream;
        outputStream = socket.OutputStream;
        stopping = false;

        readerThread = new Thread(ReadLoop);
        readerThread.Name = ResourceText.GetString2(848885);
        readerThread.Start();
    }

    public override void Close()
    {
        stopping = true;

        // Closing the socket ends the blocking Read in ReadLoop, which lets Join return.
        socket.Close();
        readerThread.Join();
        readerThread = null;
        socket.Dispose();
        socket = null;
    }

    public override void Write2(byte[] buffer, int offset, int count)
    {
        try
        {
            outputStream.Write(buffer, offset, count);
        }
        catch (Java.IO.IOException x)
        {
            // Java IO errors are rethrown as System.IO.IOException that carries only the message.
            throw new IOException(x.Message);
        }
    }

    private BluetoothSocket Connect(string name)
    {
        BluetoothDevice device = null;

        foreach (BluetoothDevice i in BluetoothAdapter.DefaultAdapter.BondedDevices)
        {
            // If several bonded devices share the name, the last one enumerated is used.
            if (i.Name == name)
                device = i;
        }

        if (device == null)
            throw new Exception(ResourceText.GetString2(848878) + name + ResourceText.GetString2(848861));

        var socket = device.CreateRfcommSocketToServiceRecord(UUID.FromString(ResourceText.GetString2(848846)));
        int attempt = 0;

        while (!socket.IsConnected)
        {
            try
            {
                socket.Connect();
            }
            catch (Exception x)
            {
                attempt++;
                Trace.TraceWarning(string.Format(ResourceText.GetString2(848805), attempt));
                // With ConnectAttempts at 1, the first failed Connect throws, wrapping the
                // original exception.
                if (attempt >= ConnectAttempts)
                    throw new Exception(ResourceText.GetString2(848771), x);
            }
        }

        return socket;
    }

    private void ReadLoop()
    {
        byte[] data = null;
        var buffer = new byte[16 * 1024];

        try
        {
            while (!stopping)
            {
                int bytesCount = inputStream.Read(buffer, 0, buffer.Length);
                if (bytesCount <= 0)
                    break;

                if (DataReceived != null)
                {
                    // Each chunk gets its own array sized to the bytes read, for example 5 bytes,
                    // so handlers can keep it while buffer is reused; no copy is made when nobody
                    // is subscribed.
                    data = new byte[bytesCount];

                    Array.Copy(buffer, data, bytesCount);
                    DataReceived(this, new DataReceivedEventArgs(data));
                }
            }
        }
        catch (Exception)
        {
            // Close sets stopping first, so failures caused by closing raise no Disconnected
            // event.
            if (!stopping)
            {
                var handler = Disconnected;
                if (handler != null)
                    Dispatcher.Post(() => handler(this, null));
            }
        }
    }
}
