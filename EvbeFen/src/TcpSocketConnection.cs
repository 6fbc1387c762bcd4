/*
 * Carries bytes over one TCP connection. Open connects and starts an asynchronous read loop,
 * Write2 sends synchronously, and Close shuts down the stream and client. Each completed read
 * copies the bytes out of a shared 4096-byte buffer, raises DataReceived and starts the next read,
 * so the loop runs until the peer closes, an I/O error occurs or the stream stops being readable.
 * The client field doubles as the connected flag, so Open and Close must alternate.
 */
using System;
using System.Text;

using System.Net.Sockets;

using RestSharp;

// TCP/IP
internal class TcpSocketConnection : Transport2
{
    public override bool IsConnected
    {
        get
        {
            return client != null;
        }
    }
    string host;
    int port;
    TcpClient client;
    NetworkStream stream;
    byte[] buffer = new byte[4096];

    public override event EventHandler<DataReceivedEventArgs> DataReceived;

    public TcpSocketConnection(string host, int port)
    {
        if (host == null) throw new ArgumentNullException(StringTable.GetString(42676));
        // Ports from 0 through 65535 inclusive are accepted; the host is only checked for null
        // here and is not resolved until Open.
        if (port < 0 || port > 65535) throw new ArgumentOutOfRangeException(StringTable.GetString(42714), StringTable.GetString(42689));
        this.host = host;
        this.port = port;
    }

    public override void Open()
    {
        if (IsConnected)
            throw new InvalidOperationException(StringTable.GetString(42721));
        var tcpClient = new TcpClient();
        // A send that cannot finish within 2000 ms throws instead of blocking Write2 indefinitely.
        tcpClient.SendTimeout = 2000;
        tcpClient.Connect(host, port);
        stream = tcpClient.GetStream();
        BeginReading();
        // Client is set only after Connect and GetStream succeed, so a failed connect leaves the
        // object closed and Open can be tried again.
        client = tcpClient;
    }
    public override void Close()
    {
        if (!IsConnected)
            throw new InvalidOperationException(StringTable.GetString(42276));
        // Waits up to 1000 ms for pending data to be sent before closing; clearing client
        // afterwards lets Open run again.
        stream.Close(1000);
        client.Close();
        client = null;
    }
    public override void Write2(byte[] data, int offset, int count)
    {
        if (!IsConnected)
            throw new InvalidOperationException(StringTable.GetString(42382));
        stream.Write(data, offset, count);
    }

    void BeginReading()
    {
        stream.BeginRead(buffer, 0, buffer.Length, OnRead, null);
    }
    void OnRead(IAsyncResult result)
    {
        byte[] data;

        if (!stream.CanRead) return;

        int bytesRead;
        try
        {
            bytesRead = stream.EndRead(result);
        }
        catch (System.IO.IOException)
        {
            // The connection was reset or failed; reading stops here and is not restarted.
            return;
        }
        // Zero bytes means the peer closed the connection, so no new read is started and the loop
        // ends.
        if (bytesRead > 0)
        {
            // The next read overwrites the shared buffer, so handlers get their own array sized to
            // the bytes read, for example 10 bytes for a 10-byte read.
            data = new byte[bytesRead];
            Array.Copy(buffer, data, bytesRead);

            // Fire event
            var handler = DataReceived;
            if (handler != null)
                handler(this, new DataReceivedEventArgs(data));

            if (stream.CanRead)
                BeginReading();
        }
    }
}
