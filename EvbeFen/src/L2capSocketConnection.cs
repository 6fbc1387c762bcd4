/*
 * Opens a Bluetooth L2CAP channel to one device address and passes incoming bytes to subscribers
 * from a background thread. Open first waits up to five seconds for a filtered BLE scan to see the
 * device. It then connects an insecure L2CAP channel on the stored PSM, takes the socket's streams
 * and starts the reader thread. The reader hands each chunk to DataReceived. When the stream ends
 * or fails without a requested stop, it raises Disconnected through AppHost.RunOnMainThread. Close
 * sets the stop flag before closing the socket, so the read it interrupts is not reported as a
 * disconnect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using System.Collections.Generic;

internal class L2capSocketConnection : Transport2
{
    private readonly Android.Content.Context context;
    private readonly string address;
    private ushort psm;
    private BluetoothSocket socket;
    private Stream inputStream;
    private Stream outputStream;
    private Thread readerThread;
    private bool stopRequested;
    /// <summary>
    /// Static, so Silent turns the informational traces on or off for every instance and for the
    /// scan callback at once.
    /// </summary>
    private static bool silent;
    public static bool Silent
    {
        get { return silent; }
        set { silent = value; }
    }
    public override bool IsConnected
    {
        // Set in Open and cleared in Close only after Join, so this reflects whether Close has
        // run, not whether the reader loop is still running.
        get { return readerThread != null; }
    }
    public override event EventHandler<DataReceivedEventArgs> DataReceived;
    public event EventHandler Disconnected;
    public L2capSocketConnection(Android.Content.Context context, string address, ushort psm)
    {
        // Each argument is stored before it is checked: a null context throws
        // ArgumentNullException, and a null or empty address throws ArgumentException.
        Android.Content.Context ctx = (this.context = context);
        if (ctx == null)
        {
            throw new ArgumentNullException(StringTable.GetString(77501));
        }
        string a = (this.address = address);
        if (string.IsNullOrEmpty(a))
        {
            throw new ArgumentException(StringTable.GetString(77525));
        }
        this.psm = psm;
    }
    public override void Open()
    {
        // Blocks for the scan wait and the connect, and WaitForDevice throws if this runs on the
        // main looper thread.
        socket = ConnectSocket(address, psm);
        inputStream = socket.InputStream;
        outputStream = socket.OutputStream;
        // Cleared here so that a connection reopened after Close starts its reader loop again.
        stopRequested = false;
        readerThread = new Thread(ReadLoop);
        readerThread.Name = StringTable.GetString(77121);
        readerThread.Start();
    }
    public override void Close()
    {
        // Must come before socket.Close: closing makes the blocked Read in ReadLoop throw or
        // return, and this flag stops ReadLoop from raising Disconnected for that.
        stopRequested = true;
        socket.Close();
        // Waits for ReadLoop to exit, so the socket is disposed only after no read is still using
        // its stream.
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
        catch (Java.IO.IOException ex)
        {
            // Only the message is carried over into the .NET exception type.
            throw new System.IO.IOException(ex.Message);
        }
    }
    private BluetoothSocket ConnectSocket(string deviceAddress, ushort channelPsm)
    {
        WaitForDevice(deviceAddress);
        if (!Silent)
        {
            Trace.TraceInformation(string.Format(StringTable.GetString(77277), deviceAddress, channelPsm));
        }
        BluetoothDevice remoteDevice = GetAdapter().GetRemoteDevice(deviceAddress);
        // An insecure channel does not require pairing or encryption to connect.
        BluetoothSocket bluetoothSocket = remoteDevice.CreateInsecureL2capChannel(channelPsm);
        try
        {
            bluetoothSocket.Connect();
        }
        catch (Exception innerException)
        {
            Trace.TraceError(StringTable.GetString(77301) + innerException.Message);
            throw new Exception(StringTable.GetString(77281), innerException);
        }
        Trace.TraceInformation(StringTable.GetString(76894));
        return bluetoothSocket;
    }
    private void WaitForDevice(string deviceAddress)
    {
        if (!Silent)
        {
            Trace.TraceInformation(StringTable.GetString(76918) + deviceAddress + StringTable.GetString(76961));
        }
        // WaitForDevice can block for up to 5000 ms, so calling it from the UI thread is rejected.
        if (Android.OS.Looper.MyLooper() == Android.OS.Looper.MainLooper)
        {
            throw new Exception(StringTable.GetString(77021));
        }
        BluetoothLeScanner bluetoothLeScanner = GetAdapter().BluetoothLeScanner;
        if (bluetoothLeScanner == null)
        {
            throw new Exception(StringTable.GetString(70502));
        }
        ScanFilter item = new ScanFilter.Builder().SetDeviceAddress(deviceAddress).Build();
        List<ScanFilter> list = new List<ScanFilter>();
        list.Add(item);
        ScanSettings scanSettings = new ScanSettings.Builder().Build();
        // ScanResultWaiter sets this event when the target address is seen; WaitOne returns false
        // if 5000 ms pass with no match.
        ManualResetEvent manualResetEvent = new ManualResetEvent(initialState: false);
        ScanResultWaiter callback = new ScanResultWaiter(deviceAddress, manualResetEvent);
        bluetoothLeScanner.StartScan(list, scanSettings, callback);
        bool num = manualResetEvent.WaitOne(5000);
        // The scan is stopped on both outcomes before the result is acted on.
        bluetoothLeScanner.StopScan(callback);
        if (!num)
        {
            Trace.TraceError(StringTable.GetString(70621));
            throw new Exception(StringTable.GetString(70255));
        }
    }
    private void ReadLoop()
    {
        try
        {
            // One 16384-byte buffer is reused for every read.
            byte[] array = new byte[16384];
            while (!stopRequested)
            {
                int num = inputStream.Read(array, 0, array.Length);
                if (num <= 0)
                {
                    break;
                }
                byte[] array2;
                // With no subscribers, the bytes read are discarded.
                if (DataReceived != null)
                {
                    // A copy is needed because the next read overwrites the shared buffer; a
                    // 20-byte read yields a 20-byte array.
                    array2 = new byte[num];
                    Array.Copy(array, array2, num);
                    DataReceived(this, new DataReceivedEventArgs(array2));
                }
            }
        }
        catch (Exception)
        {
        }
        if (!stopRequested)
        {
            // A local copy keeps the handler from changing between the null check and the deferred
            // call on the main thread.
            EventHandler localDisconnected = Disconnected;
            if (localDisconnected != null)
            {
                AppHost.RunOnMainThread(delegate
                {
                    localDisconnected(this, null);
                });
            }
        }
    }
    private BluetoothAdapter GetAdapter()
    {
        BluetoothManager bluetoothManager = (BluetoothManager)context.GetSystemService(StringTable.GetString(70367));
        BluetoothAdapter adapter = bluetoothManager.Adapter;
        if (adapter == null)
        {
            throw new Exception(StringTable.GetString(70351));
        }
        return adapter;
    }
    private class ScanResultWaiter : ScanCallback
    {
        private readonly string expectedAddress;
        private readonly ManualResetEvent foundEvent;
        public ScanResultWaiter(string expectedAddress, ManualResetEvent foundEvent)
        {
            this.expectedAddress = expectedAddress;
            this.foundEvent = foundEvent;
        }
        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            foreach (ScanResult item in results)
            {
                OnScanResult(item);
            }
        }
        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            OnScanResult(result);
        }
        /// <summary>
        /// Both callback overloads land here, and batch results are checked one at a time. The
        /// match is an exact string comparison. Setting the event again after a match has no
        /// further effect.
        /// </summary>
        private void OnScanResult(ScanResult result)
        {
            if (!L2capSocketConnection.Silent)
            {
                Trace.TraceInformation(StringTable.GetString(70115) + result.Device?.Address + StringTable.GetString(69649) + result.Device?.Name);
            }
            if (result.Device?.Address == expectedAddress)
            {
                foundEvent.Set();
            }
        }
    }
}
