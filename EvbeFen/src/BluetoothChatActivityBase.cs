/*
 * Bridges a paired Bluetooth RFCOMM device to a TCP endpoint. The screen reads host and port from
 * the layout, picks a paired device whose name starts with a fixed prefix, and opens both sockets.
 * Two background threads then copy bytes in each direction and add to shared byte counters. A
 * repeating timer, started on resume and cancelled on pause, copies those counters into the views.
 * The _running flag guards OpenConnection and Disconnect, which throw unless called alternately,
 * and it drives the button text, the field enabling and the keep-screen-on flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Util;

/// <summary>
/// Subclasses supply only resource IDs; all behaviour lives in the nested BluetoothChatScreen,
/// which looks up its views through these IDs.
/// </summary>
internal abstract class BluetoothChatActivityBase : PresenterActivity
{
    protected abstract int LayoutId { get; }
    protected abstract int ToolbarId { get; }
    protected abstract int AddressInputId { get; }
    protected abstract int PortInputId { get; }
    protected abstract int ConnectButtonId { get; }
    protected abstract int SentCountViewId { get; }
    protected abstract int ReceivedCountViewId { get; }

    /// <summary>
    /// Names the nested screen type as this activity's presenter.
    /// </summary>
    protected override Type PresenterType { get; } = typeof(BluetoothChatScreen);

    private class BluetoothChatScreen : ActivityHostBase<BluetoothChatActivityBase>
    {
        private const string DefaultHost = "";
        private const int DefaultPort = 5002;

        private HandlerTimer _updateTimer;
        /// <summary>
        /// Set true only after both forwarding threads have started, and cleared first in
        /// Disconnect; ConnectClick uses it to choose between connecting and disconnecting.
        /// </summary>
        private bool _running;

        /// <summary>
        /// _rxBytes counts bytes received from TCP and written to Bluetooth by NetworkForward;
        /// _txBytes counts bytes read from Bluetooth and sent over TCP by SerialForward.
        /// </summary>
        private int _rxBytes;
        private int _txBytes;

        /// <summary>
        /// These four are assigned together in OpenConnection and released together in Disconnect,
        /// or in OpenConnection's catch when opening fails.
        /// </summary>
        private BluetoothSocket _btSocket;
        private Stream _btInput;
        private Stream _btOutput;
        private System.Net.Sockets.Socket _netSocket;

        // Serial->Network, Network->Serial
        private Thread _rxThread, _txThread;

        private EditText HostField { get; set; }
        private EditText PortField { get; set; }
        private Button ConnectButton { get; set; }
        private TextView TxBytesField { get; set; }
        private TextView RxBytesField { get; set; }

        protected override void OnCreateWithState(Bundle savedInstanceState)
        {
            base.OnCreateWithState(savedInstanceState);

            Activity.SetContentView(Activity.LayoutId);
            ConnectButton = Activity.FindViewById<Button>(Activity.ConnectButtonId);
            ConnectButton.Click += ConnectClick;
            HostField = Activity.FindViewById<EditText>(Activity.AddressInputId);
            PortField = Activity.FindViewById<EditText>(Activity.PortInputId);
            RxBytesField = Activity.FindViewById<TextView>(Activity.ReceivedCountViewId);
            TxBytesField = Activity.FindViewById<TextView>(Activity.SentCountViewId);

            // Defaults
            if (savedInstanceState == null)
            {
                // Defaults are written only on a fresh start; when state is restored the fields
                // are left as they are.
                HostField.Text = DefaultHost;
                PortField.Text = DefaultPort.ToString();
            }

            Activity.SetActionBar(Activity.FindViewById<Toolbar>(Activity.ToolbarId));

            // Brings the button and fields in line with _running, which is false on creation.
            UpdateConnected();
            UpdateCounters();
        }

        protected override void OnResumed()
        {
            base.OnResumed();

            // Counter refresh every 0.2 s runs while the screen is resumed and is cancelled in
            // OnPaused.
            _updateTimer = HandlerTimer.StartRepeating(TimeSpan.FromSeconds(0.2), Update);
        }

        protected override void OnPaused()
        {
            // Relies on OnResumed having started the timer.
            _updateTimer.Cancel();
            // Cleared so the next OnResumed starts a fresh timer.
            _updateTimer = null;

            base.OnPaused();
        }

        private void ConnectClick(object sender, EventArgs e)
        {
            if (!_running)
            {
                var paired = BtService.GetPairedDeviceNames();
                // With no matching device a message is shown, with one it connects directly, and
                // with more the user picks one from a list.
                switch (paired.Length)
                {
                    case 0:
                        ShowMessage("No bluetooth devices found");
                        break;
                    case 1:
                        ConnectClick(paired[0]);
                        break;
                    default:
                        ConnectClickDialog(paired);
                        break;
                }
            }
            else
            {
                Disconnect();
                UpdateConnected();
            }
        }

        private void ConnectClick(string btServicePrefix)
        {
            try
            {
                // int.Parse throws on a port such as "abc"; that exception, like any connection
                // failure, is caught below and shown as a dialog.
                OpenConnection(btServicePrefix, HostField.Text, int.Parse(PortField.Text));
                UpdateConnected();
            }
            catch (Exception e)
            {
                ShowMessage(e.Message);
            }
        }

        private void ConnectClickDialog(string[] paired)
        {
            new AlertDialog.Builder(Activity)
                .SetSingleChoiceItems(paired, -1, (i, args) =>
                {
                    // args.Which is the index of the tapped row in paired; the connect attempt
                    // runs before the dialog is dismissed.
                    ConnectClick(paired[args.Which]);
                    ((AlertDialog) i).Dismiss();
                })
                .SetNegativeButton("Cancel", (_, __) => { })
                .Show();
        }

        private void Update(HandlerTimer _)
        {
            UpdateCounters();
        }

        private void UpdateConnected()
        {
            HostField.Enabled = PortField.Enabled = !_running;
            ConnectButton.Text = _running ? "Disconnect" : "Connect";
            // KeepScreenOn is the mask, so passing 0 clears only that flag and leaves the other
            // window flags alone.
            Activity.Window.SetFlags(_running ? WindowManagerFlags.KeepScreenOn : 0, WindowManagerFlags.KeepScreenOn);
            IsBusy = _running;
        }

        private void UpdateCounters()
        {
            // Pads to nine digits, so 1234 shows as 000001234; larger values are shown in full.
            RxBytesField.Text = string.Format("{0:000000000}", _rxBytes);
            TxBytesField.Text = string.Format("{0:000000000}", _txBytes);
        }

        private void ShowMessage(string message)
        {
            new AlertDialog.Builder(Activity)
                .SetTitle("Message:")
                .SetMessage(message)
                .SetNeutralButton("OK", (_, __) => { })
                .Show();
        }

        /// <summary>
        /// Opens Bluetooth first and then TCP. If any step throws, whatever was opened is closed
        /// and the exception is rethrown to ConnectClick, and _running stays false.
        /// </summary>
        public void OpenConnection(string btServiceName, string btIpHost, int btPort)
        {
            if (_running)
            {
                throw new InvalidOperationException();
            }
            try
            {
                _btSocket = BtService.ConnectBluetoothSocket(btServiceName);
                _btInput = _btSocket.InputStream;
                _btOutput = _btSocket.OutputStream;
                _netSocket = new System.Net.Sockets.Socket(
                    System.Net.Sockets.AddressFamily.InterNetwork, 
                    System.Net.Sockets.SocketType.Stream, 
                    System.Net.Sockets.ProtocolType.Tcp);
                _netSocket.Connect(btIpHost, btPort);
                // Counters are reset before the threads start, so every count belongs to this
                // connection.
                _rxBytes = 0;
                _txBytes = 0;
                _rxThread = new Thread(SerialForward);
                _txThread = new Thread(NetworkForward);
                _rxThread.Start();
                _txThread.Start();
                // Set last, so an exception from any earlier step leaves the screen in the
                // disconnected state.
                _running = true;
            }
            catch
            {
                if (_btSocket != null)
                {
                    BtService.CloseSocket(_btSocket);
                    _btSocket = null;
                    _btInput = null;
                    _btOutput = null;
                }
                if (_netSocket != null)
                {
                    _netSocket.Dispose();
                    _netSocket = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Closing both sockets before the Join calls is what ends the threads: a blocked read or
        /// receive then fails or returns zero and the thread returns. Joining first could block the
        /// UI thread indefinitely.
        /// </summary>
        public void Disconnect()
        {
            if (!_running)
            {
                throw new InvalidOperationException();
            }
            _running = false;
            BtService.CloseSocket(_btSocket);
            _btSocket = null;
            _btInput = null;
            _btOutput = null;
            // Passing false means the socket cannot be reused; it is disposed on the next line
            // anyway.
            _netSocket.Disconnect(false);
            _netSocket.Dispose();
            _netSocket = null;
            _rxThread.Join();
            _txThread.Join();
            _rxThread = null;
            _txThread = null;
        }

        /// <summary>
        /// Runs on _rxThread and copies Bluetooth input to the TCP socket in chunks of up to 4096
        /// bytes. It ends on end of stream, on a read error, or when a chunk cannot be fully sent.
        /// </summary>
        private void SerialForward()
        {
            var buffer = new byte[4096];

            while (true)
            {
                int read;
                try
                {
                    read = _btInput.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                        return;
                }
                catch
                {
                    return;
                }

                // Write all to network:
                {
                    // Send may accept only part of the chunk. For example, with 4096 bytes read
                    // and 1500 sent, remain becomes 2596 and offset 1500, and the loop sends the
                    // rest.
                    int remain = read;
                    int offset = 0;
                    while (true)
                    {
                        int written;
                        try
                        {
                            written = _netSocket.Send(buffer, offset, remain, SocketFlags.None);
                            if (written <= 0)
                                break;
                        }
                        catch
                        {
                            break;
                        }

                        _txBytes += written;

                        remain -= written;
                        offset += written;

                        if (remain == 0)
                            break;
                    }

                    // Bytes were left unsent because Send failed or returned zero, so forwarding
                    // stops.
                    if (remain != 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Runs on _txThread and copies TCP data to the Bluetooth output stream until the peer
        /// closes, a receive fails or a write fails.
        /// </summary>
        private void NetworkForward()
        {
            var buffer = new byte[4096];

            while (true)
            {
                int count;
                try
                {
                    // Receive blocks until data arrives; zero means the remote side has closed the
                    // connection.
                    count = _netSocket.Receive(buffer);
                    if (count <= 0)
                        return;
                }
                catch
                {
                    return;
                }

                // Counted before the write, so a chunk whose write then fails is still included.
                _rxBytes += count;

                try
                {
                    _btOutput.Write(buffer, 0, count);
                }
                catch
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Static helpers over the default Bluetooth adapter; devices are selected by their paired
    /// name.
    /// </summary>
    private static class BtService
    {
        private const string LansavexDevicePrefix = "LANSAVEX-";
        private const string LansavexServiceUuid = "00001101-0000-1000-8000-00805F9B34FB";
        private const int BtConnectRetries = 1;

        /// <summary>
        /// Returns names of bonded devices that start with the prefix, using a case-sensitive
        /// comparison. It returns an empty array when the device has no Bluetooth adapter.
        /// </summary>
        public static string[] GetPairedDeviceNames()
        {
            var names = new List<string>();
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null)
            {
                System.Diagnostics.Trace.TraceWarning("Bluetooth not supported");
                return new string[0];
            }
            foreach (var pairedDevice in adapter.BondedDevices)
            {
                if (pairedDevice.Name.StartsWith(LansavexDevicePrefix, StringComparison.InvariantCulture))
                {
                    names.Add(pairedDevice.Name);
                }
            }
            return names.ToArray();
        }

        public static BluetoothSocket ConnectBluetoothSocket(string deviceNamePrefix)
        {
            BluetoothDevice device = null;
            // Matches the exact name; if several bonded devices share it, the last one in the
            // enumeration is used.
            foreach (var pairedDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                if (pairedDevice.Name == deviceNamePrefix)
                {
                    device = pairedDevice;
                }
            }
            if (device == null)
            {
                throw new Exception(string.Format("LANSAVEX Service '{0}' is not paired", deviceNamePrefix));
            }
            // Opens an RFCOMM socket to the service record identified by the fixed UUID.
            var socket = device.CreateRfcommSocketToServiceRecord(UUID.FromString(LansavexServiceUuid));
            // Loops until the socket reports connected. Each failed Connect counts as a retry, and
            // the error is rethrown wrapped once the count reaches BtConnectRetries.
            int retries = 0;
            for (;;)
            {
                try
                {
                    socket.Connect();
                }
                catch (Exception e)
                {
                    ++retries;
                    System.Diagnostics.Trace.TraceWarning(string.Format("Connection failed! retries={0}", retries));
                    // With BtConnectRetries at 1, the first failure makes retries 1 and throws, so
                    // only one attempt is made.
                    if (retries >= BtConnectRetries)
                    {
                        throw new Exception("Cannot open bluetooth socket", e);
                    }
                }
                if (socket.IsConnected)
                {
                    break;
                }
            }
            return socket;
        }

        /// <summary>
        /// Used for both normal disconnects and failed opens; callers null their references
        /// afterwards.
        /// </summary>
        public static void CloseSocket(BluetoothSocket socket)
        {
            socket.Close();
            socket.Dispose();
        }
    }
}
