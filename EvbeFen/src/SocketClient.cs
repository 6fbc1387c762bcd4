/*
 * Relays bytes between a TCP connection and a Transport2 in both directions. A dedicated thread
 * reads from the socket and writes each chunk into the transport through Write2. Payloads from the
 * transport's DataReceived event are sent out on the socket. Connect must come before Disconnect,
 * and each throws if called in the wrong state. A failure on either path posts a single
 * Disconnected notification to the SynchronizationContext captured in the constructor, unless a
 * Disconnect is already under way.
 */
using System;
using System.Net.Sockets;
using System.Threading;

internal class SocketClient {
    private readonly Transport2 transport;
    private readonly string host;
    private readonly int port;
    /// <summary>
    /// Captured at construction so Disconnected handlers run through the creator's context, not on
    /// the receive thread or inside a transport callback.
    /// </summary>
    private readonly SynchronizationContext synchronizationContext;
    private Socket socket;
    private Thread receiveThread;
    /// <summary>
    /// Limits each connection to one posted Disconnected notification; Connect resets it.
    /// </summary>
    private bool errorReported;
    /// <summary>
    /// Set by Disconnect before the shutdown, so the receive failure that the shutdown causes is
    /// not reported as a dropped connection.
    /// </summary>
    private bool closing;
    private bool isConnected;
    private int bytesSent;
    private int bytesReceived;
    private EventHandler disconnected;

    public bool IsConnected {
        get { return isConnected; }
        private set { isConnected = value; }
    }

    public int BytesSent {
        get { return bytesSent; }
        private set { bytesSent = value; }
    }

    public int BytesReceived {
        get { return bytesReceived; }
        private set { bytesReceived = value; }
    }

    public event EventHandler Disconnected {
        add {
            EventHandler previous;
            EventHandler current = disconnected;

            // Lock-free subscribe: the loop retries whenever another thread replaced the delegate
            // between the read and the CompareExchange.
            do {
                previous = current;
                current = Interlocked.CompareExchange(ref disconnected, (EventHandler) Delegate.Combine(previous, value), current);
            } while (current != previous);
        }
        remove {
            EventHandler previous;
            EventHandler current = disconnected;

            do {
                previous = current;
                current = Interlocked.CompareExchange(ref disconnected, (EventHandler) Delegate.Remove(previous, value), current);
            } while (current != previous);
        }
    }

    public SocketClient(Transport2 transport, string host, int port) {
        if (transport == null) {
            throw new ArgumentNullException(StringTable.GetString(14263));
        }
        this.transport = transport;

        if (host == null) {
            throw new ArgumentNullException(nameof(host));
        }
        this.host = host;

        this.port = port;
        synchronizationContext = SynchronizationContext.Current;

        // The transport must already be connected when this client is built.
        if (!this.transport.IsConnected) {
            throw new ArgumentException(StringTable.GetString(14254));
        }
    }

    public void Connect() {
        if (IsConnected) {
            throw new InvalidOperationException(StringTable.GetString(13857));
        }

        BytesSent = 0;
        BytesReceived = 0;
        errorReported = false;
        closing = false;

        Socket newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        // This call blocks, and no state is stored until it succeeds, so a failed connect leaves
        // the client not connected.
        newSocket.Connect(host, port);

        socket = newSocket;
        receiveThread = new Thread(ReceiveLoop);
        receiveThread.Start();
        transport.DataReceived += OnDataReceived;
        IsConnected = true;
    }

    public void Disconnect() {
        if (!IsConnected) {
            throw new InvalidOperationException(StringTable.GetString(13930));
        }

        closing = true;
        // Unsubscribing first stops new payloads from being sent on a socket that is shutting
        // down.
        transport.DataReceived -= OnDataReceived;
        // The shutdown makes the blocking Receive return or throw, which ends ReceiveLoop so that
        // Join can finish.
        socket.Shutdown(SocketShutdown.Both);
        receiveThread.Join();
        socket.Close();
        socket = null;
        IsConnected = false;
    }

    private void ReceiveLoop() {
        byte[] buffer = new byte[4096];

        while (true) {
            int numBytesReceived;

            try {
                numBytesReceived = socket.Receive(buffer);
            } catch (Exception) {
                ReportError();
                break;
            }

            // A result of zero means the peer closed its side, which is handled as a lost
            // connection.
            if (numBytesReceived <= 0) {
                ReportError();
                break;
            }

            try {
                transport.Write2(buffer, 0, numBytesReceived);
            } catch (Exception) {
                ReportError();
                break;
            }

            BytesReceived += numBytesReceived;
        }
    }

    private void OnDataReceived(object sender, DataReceivedEventArgs e) {
        try {
            int numBytesSent = socket.Send(e.Payload);

            // A partial send is treated as a failure, the same as an exception.
            if (numBytesSent != e.Payload.Length) {
                throw new Exception(StringTable.GetString(14005));
            }

            BytesSent += e.Payload.Length;
        } catch (Exception) {
            ReportError();
        }
    }

    private void ReportError() {
        if (!closing && !errorReported) {
            errorReported = true;
            // Post queues the notification asynchronously instead of running the handlers on the
            // failing thread.
            synchronizationContext.Post(RaiseDisconnected, null);
        }
    }

    private void RaiseDisconnected(object state) {
        // Checked again because Disconnect may have started between the post and its delivery.
        if (!closing) {
            EventHandler handler = disconnected;

            if (handler != null) {
                handler(this, null);
            }
        }
    }
}
