using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

/// <summary>
/// ProtocolHandler2 over the link's K-line channel (the twin of EcuSession): every outgoing frame
/// copies its header fields from the module's AccessOptions.
/// </summary>
internal class DeviceSession : ProtocolHandler2
{
    private readonly int baudRate;
    private readonly AccessOptions header;
    private bool connected;

    public override bool IsConnected => connected;

    public DeviceSession(IEcuSession session, int baudRate, AccessOptions header)
        : base(session)
    {
        this.baudRate = baudRate;
        this.header = header;
    }

    public override void Connect()
    {
        Transport.RequestStep(baudRate, TransferStep.Header);
        connected = true;
    }

    public override void Disconnect()
    {
        // Cleared first, so the session reads as disconnected even when closing fails; those
        // failures are only traced.
        connected = false;
        try
        {
            Transport.Erase();
        }
        catch (TransportException e)
        {
            Trace.TraceWarning(e.Message);
        }
        catch (System.IO.IOException e)
        {
            Trace.TraceWarning(e.Message);
        }
    }

    protected override bool CheckResponse(byte[] data)
    {
        try
        {
            return Transport.ApplyState(new Packet(header, data));
        }
        catch (TransportException e)
        {
            Trace.TraceWarning(e.Message);
            return false;
        }
        catch (System.IO.IOException e)
        {
            Trace.TraceWarning(e.Message);
            return false;
        }
    }

    protected override byte[] ReadFrame(int timeout)
    {
        Transport.Timeout = timeout;
        if (Transport.TryGetState(out Packet item))
        {
            return item.Payload;
        }
        return null;
    }

    /// <summary>
    /// Switches the module's link to the given channel kind; false when the link refuses.
    /// </summary>
    public bool TrySwitchChannel(ChannelKind kind)
    {
        return Transport.ExchangeFrame(25, 25, kind, header.Flags, header.Version, out byte _, out byte _);
    }

    public void SwitchChannel(ChannelKind kind)
    {
        if (!TrySwitchChannel(kind))
        {
            throw new ProtocolException(nameof(SwitchChannel));
        }
    }

    /// <summary>
    /// K-line modules send the text in numbered chunks: a length query (9, selector - 1) whose
    /// reply is one byte, then a request (9, selector) answered by chunks 1 .. length-1 of
    /// [?, index, 4 text bytes]. Without chunks the reply is the usual table.
    /// </summary>
    public FaultCode ReadStringTable(byte selector, int width, out string[] strings, bool chunked)
    {
        if (!chunked)
        {
            return ReadStringTable(selector, width, out strings);
        }
        strings = null;
        FaultCode result = TryExchangeByteCommand(9, (byte)(selector - 1), out byte[] msg);
        if (result != FaultCode.Fault0)
        {
            return result;
        }
        if (msg.Length != 1)
        {
            return FaultCode.Fault2;
        }
        int messageLength = msg[0];
        result = SendRequest(new Request(9, new byte[] { selector }));
        if (result != FaultCode.Fault0)
        {
            return result;
        }
        List<byte> name = new List<byte>();
        for (int index = 1; index < messageLength; index++)
        {
            result = ReceiveAnyFrame(out Response response);
            if (result != FaultCode.Fault0)
            {
                return result;
            }
            if (response.Data.Length != 6 || response.Data[1] != index)
            {
                return FaultCode.Fault2;
            }
            name.AddRange(ArrayExtensions.SkipFirst(response.Data, 2));
        }
        int end = name.IndexOf(0);
        strings = new string[] { Encoding.ASCII.GetString(name.ToArray(), 0, end == -1 ? name.Count : end).Trim() };
        return FaultCode.Fault0;
    }

    public override FaultCode TryReadIdentifiers(out string[] strings)
    {
        return ReadStringTable(4, 16, out strings, true);
    }
}
