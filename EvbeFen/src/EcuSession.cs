/*
 * Runs a ProtocolSession over an IEcuConnection whose lock is taken in Connect and released in
 * Disconnect. Outgoing bytes are wrapped in a Packet stamped with the stored AccessOptions and
 * sent with TrySetOption. Incoming frames are read with TryGetOption after the baud rate is set.
 * The exchange helpers form a ladder: the Try forms report failure as false, the plain forms turn
 * it into a ProtocolException, and the Default forms take the mode from the header's Kind.
 * ReadStrings uses the base class's Execute, SendRequest and ReceiveResponse to assemble one ASCII
 * name from a run of numbered replies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

internal class EcuSession : ProtocolSession
{
    /// <summary>
    /// Passed unchanged to TryLock each time Connect is called.
    /// </summary>
    private int lockTimeout;
    /// <summary>
    /// Supplies the IsFinal, Kind, Flags and Version of every outgoing packet, and the default mode
    /// for the exchange helpers.
    /// </summary>
    private AccessOptions header;
    private bool connected;

    public override bool IsConnected
    {
        get { return connected; }
    }

    public EcuSession(IEcuConnection transport, int lockTimeout, AccessOptions header)
        : base(transport)
    {
        this.lockTimeout = lockTimeout;
        this.header = header;
    }

    public override void Connect()
    {
        // A failed lock leaves the session reported as disconnected rather than throwing, and
        // calling Connect again retries with the same timeout.
        connected = Transport.TryLock(lockTimeout);
    }

    public override void Disconnect()
    {
        // Cleared before unlocking so that IsConnected reads false even when Unlock throws.
        connected = false;
        try
        {
            Transport.Unlock();
        }
        catch (TransportException e)
        {
            // Unlock failures of these two exception types are logged and swallowed, so Disconnect
            // does not throw for them.
            Trace.TraceWarning(ResourceText.GetString(38343) + e.Message);
        }
        catch (System.IO.IOException e)
        {
            Trace.TraceWarning(ResourceText.GetString(38343) + e.Message);
        }
    }

    protected override bool TryTransmit(byte[] data)
    {
        // Transport and I/O errors become a false result plus a trace warning, so callers only see
        // success or failure.
        try
        {
            Packet packet = CreatePacket(data);
            return Transport.TrySetOption(packet);
        }
        catch (TransportException e)
        {
            Trace.TraceWarning(ResourceText.GetString(38296) + e.Message);
            return false;
        }
        catch (System.IO.IOException e)
        {
            Trace.TraceWarning(ResourceText.GetString(38296) + e.Message);
            return false;
        }
    }

    protected override byte[] ReadFrame(int baudRate)
    {
        Packet item;
        // The baud rate is set on the transport before each read and stays at this value
        // afterwards.
        Transport.BaudRate = baudRate;
        if (Transport.TryGetOption(out item))
        {
            return item.Payload;
        }
        // Null means no packet was available, so callers must check for it.
        return null;
    }

    public bool TryExchange(TransferMode mode, out byte flagValue, out byte value)
    {
        // The two fixed arguments of 25 are passed together with the header's Flags and Version;
        // only the mode varies between calls.
        return Transport.TryExchange(25, 25, mode, header.Flags, header.Version, out flagValue, out value);
    }

    public bool TryExchangeDefault(out byte flagValue, out byte value)
    {
        return TryExchange(header.Kind, out flagValue, out value);
    }

    public bool TryExchangeWith(TransferMode mode)
    {
        byte flagValue;
        byte value;
        return TryExchange(mode, out flagValue, out value);
    }

    public bool TryExchangeWithDefault()
    {
        return TryExchangeWith(header.Kind);
    }

    public void Exchange(TransferMode mode, out byte flagValue, out byte value)
    {
        if (!TryExchange(mode, out flagValue, out value))
        {
            // Turns a false result from TryExchange into an exception, so this method only returns
            // normally on success.
            throw new ProtocolException(ResourceText.GetString(38266));
        }
    }

    public void ExchangeDefault(out byte flagValue, out byte value)
    {
        Exchange(header.Kind, out flagValue, out value);
    }

    public void ExchangeWith(TransferMode mode)
    {
        byte flagValue;
        byte value;
        Exchange(mode, out flagValue, out value);
    }

    public void ExchangeWithDefault()
    {
        ExchangeWith(header.Kind);
    }

    public override RegisterId ReadStrings(out string[] strings)
    {
        strings = null;
        byte[] msg;
        // A result other than Reg00 goes straight back to the caller; on success the reply must be
        // exactly one byte.
        RegisterId result = Execute(9, 3, out msg);
        if (result != RegisterId.Reg00)
        {
            return result;
        }
        if (msg.Length != 1)
        {
            return RegisterId.Reg02;
        }
        //  The first byte is just the length
        int messageLength = msg[0];

        // Serialises as the bytes 9, 4; after it the name parts are only received, with no further
        // requests sent.
        Request request = new Request(9, new byte[] { 4 });
        result = SendRequest(request);
        if (result != RegisterId.Reg00)
        {
            return result;
        }

        List<byte> name = new List<byte>();
        // Expects messageLength minus one replies numbered from 1; for a length of 3, replies 1
        // and 2 each add 4 bytes, giving 8. A reply of the wrong size or out of order returns
        // Reg02 and leaves strings null.
        for (int index = 1; index < messageLength; index++)
        {
            Reply reply;
            result = ReceiveResponse(out reply);
            if (result != RegisterId.Reg00)
            {
                return result;
            }
            if (reply.Payload.Length != 6)
            {
                return RegisterId.Reg02;
            }
            if (reply.Payload[1] != index)
            {
                return RegisterId.Reg02;
            }
            // Drops the first two bytes of each 6-byte payload and keeps the remaining four.
            name.AddRange(ArrayExtensions.SkipFirst<byte>(reply.Payload, 2));
        }

        //  The string has 0 at the end, so strip everything after and including the 0
        int strEnd = name.IndexOf(0);
        // When there is no zero byte, the whole buffer is used.
        int count = strEnd == -1 ? name.Count : strEnd;
        // Trim also removes spaces around the decoded name.
        string tableName = Encoding.ASCII.GetString(name.ToArray(), 0, count).Trim();
        // On success the array always holds exactly one element.
        strings = new string[] { tableName };
        return RegisterId.Reg00;
    }

    /// <summary>
    /// Copies the header fields into a new Packet; the payload array is stored by reference.
    /// </summary>
    private Packet CreatePacket(byte[] data)
    {
        Packet packet = default(Packet);
        packet.IsFinal = header.IsFinal;
        packet.Kind = header.Kind;
        packet.Flags = header.Flags;
        packet.Version = header.Version;
        packet.Payload = data;
        return packet;
    }
}
