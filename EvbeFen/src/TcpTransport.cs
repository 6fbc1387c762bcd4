using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Summary:
//     Provides a transport over a TcpClient-instance that raises an event for received data.
internal class TcpTransport : Transport2
{
    #region Fields

    // Our target host to connect to.
    private string _host;

    // The target port to connect to.
    private int _port;

    // The wrapped Tcp client instance.
    private TcpClient _TcpClient;

    // The network stream containing our traffic.
    private NetworkStream _networkStream;

    // The Eventhandler to raise when data is received.
    private EventHandler<DataReceivedEventArgs> _dataReceivedEventHandler;

    // The buffer for receiving incoming data.
    private byte[] _rawDataBuffer = new byte[4096];

    #endregion

    #region Constructors

    // Summary:
    //     Creates a transport over a System.Net.Sockets.TcpClient for the given host and port.
    //
    // Parameters:
    //   host:
    //     The target IP addess to connect to.
    //
    //   port:
    //     The target port to connect to.
    //
    // Exceptions:
    //   T:System.ArgumentNullException:
    //     The host parameter is null.
    //
    //   T:System.ArgumentOutOfRangeException:
    //     The port parameter is invalid.
    public TcpTransport(string host, int port)
    {
        if (host == null) throw new ArgumentNullException(nameof(host));
        // Valid ports run from IPEndPoint.MinPort to MaxPort, that is 0 to 65535.
        if (port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort) throw new ArgumentOutOfRangeException(nameof(port), "Port number is out of range.");
        _host = host;
        _port = port;
    }

    #endregion

    #region Properties

    // Summary:
    //     Holds a value whether the wrapped Tcp client is connected.
    public override bool IsConnected
    {
        // This only reflects Open and Close having run, not whether the remote side still holds
        // the socket.
        get { return _TcpClient != null; }
    }

    #endregion

    #region Events

    // Summary:
    //     This event is raised, when data is received from the stream.
    public override event EventHandler<DataReceivedEventArgs> DataReceived
    {
        // Lock-free subscribe: retry the combine until no other thread swapped the handler in
        // between.
        add { EventHandler<DataReceivedEventArgs> previousHandler; EventHandler<DataReceivedEventArgs> newHandler = _dataReceivedEventHandler; do { previousHandler = newHandler; EventHandler<DataReceivedEventArgs> combinedHandler = (EventHandler<DataReceivedEventArgs>)Delegate.Combine(previousHandler, value); newHandler = System.Threading.Interlocked.CompareExchange(ref _dataReceivedEventHandler, combinedHandler, previousHandler); } while (newHandler != previousHandler); }
        // Same compare-and-swap loop as add, so concurrent unsubscribes never lose a change.
        remove { EventHandler<DataReceivedEventArgs> previousHandler; EventHandler<DataReceivedEventArgs> newHandler = _dataReceivedEventHandler; do { previousHandler = newHandler; EventHandler<DataReceivedEventArgs> removedHandler = (EventHandler<DataReceivedEventArgs>)Delegate.Remove(previousHandler, value); newHandler = System.Threading.Interlocked.CompareExchange(ref _dataReceivedEventHandler, removedHandler, previousHandler); } while (newHandler != previousHandler); }
    }

    #endregion

    #region Methods

    // Summary:
    //     Start receiving data on the underlaying stream.
    private void BeginReceivingData()
    {
        // Reads up to 4096 bytes per call; the callback re-arms the read, so one read is
        // outstanding at a time.
        _networkStream.BeginRead(_rawDataBuffer, 0, _rawDataBuffer.Length, ReceiveDataCallback, null);
    }

    // Summary:
    //     Called when data is received.
    //
    // Parameters:
    //   result:
    //     The result of the asynchronous read operation.
    private void ReceiveDataCallback(IAsyncResult result)
    {
        // After Close the stream can no longer read, so a late callback stops here without calling
        // EndRead.
        if (!_networkStream.CanRead) return;
        int byteCount;
        // A connection reset by the remote side ends receiving the same way as a closed connection.
        try { byteCount = _networkStream.EndRead(result); }
        catch (System.IO.IOException) { return; }
        // A count of zero means the remote end closed the connection; receiving stops and no event
        // is raised.
        if (byteCount <= 0) return;
        // Copy out because the next BeginRead reuses the shared buffer; e.g. 10 bytes read yields
        // a 10-byte array.
        var dataBuffer = new byte[byteCount];
        Array.Copy(_rawDataBuffer, dataBuffer, byteCount);
        // Listeners run on the read-callback thread, before the next read is started, so events
        // never overlap.
        _dataReceivedEventHandler?.Invoke(this, new DataReceivedEventArgs(dataBuffer));
        if (_networkStream.CanRead) BeginReceivingData();
    }

    // Summary:
    //     Connects the underlaying Tcp client implementation to the target host.
    //
    // Exceptions:
    //   T:System.InvalidOperationException:
    //     The Tcp client is already connected to the host.
    public override void Open()
    {
        if (_TcpClient != null) throw new InvalidOperationException("Already connected to the host.");
        var client = new TcpClient();
        // Send timeout is in milliseconds: a blocked write fails after 2 seconds.
        client.SendTimeout = 2000;
        client.Connect(_host, _port);
        // Set only after Connect succeeds, so a failed connect leaves the transport closed and
        // Open can be retried.
        _TcpClient = client;
        _networkStream = client.GetStream();
        BeginReceivingData();
    }

    // Summary:
    //     Disconnects the underlaying Tcp client implementation from the target host.
    //
    // Exceptions:
    //   T:System.InvalidOperationException:
    //     The Tcp client is not connected to the remote host.
    public override void Close()
    {
        if (_TcpClient == null) throw new InvalidOperationException("Not connected.");
        // Waits up to 1000 ms for pending data to be sent before closing.
        _networkStream.Close(1000);
        _TcpClient.Close();
        // Clearing the client lets Open be called again on the same instance.
        _TcpClient = null;
    }

    // Summary:
    //     Sends the provided data to the target host.
    //
    // Parameters:
    //   buffer:
    //     The data buffer.
    //
    //   offset:
    //     The offset to start sending from.
    //
    //   count:
    //     The byte count to send.
    //
    // Exceptions:
    //   T:System.InvalidOperationException:
    //     The Tcp client is not connected to the remote host.
    public override void Write2(byte[] buffer, int offset, int count)
    {
        if (!IsConnected) throw new InvalidOperationException("Not connected.");
        // Blocks until the data is written; subject to the 2-second send timeout set in Open.
        _networkStream.Write(buffer, offset, count);
    }

    #endregion
}
