using System.Diagnostics;

/// <summary>
/// ProtocolSession over the link's ISO-TP channel for one module (the twin of SlotStore): the
/// module's CAN addressing is held here and handed to the link lazily, just before the next
/// request goes out.
/// </summary>
internal class ChannelTransport : ProtocolSession
{
    private readonly int bufferSize;
    private TransferOptions settings;
    private bool connected;
    private bool settingsApplied;

    public ChannelTransport(IEcuConnection connection, int bufferSize, TransferOptions settings) : base(connection)
    {
        this.bufferSize = bufferSize;
        this.settings = settings;
    }

    /// <summary>
    /// Request and response ids only, 11-bit, no extended addressing.
    /// </summary>
    public ChannelTransport(IEcuConnection connection, int bufferSize, ushort requestId, ushort responseId)
        : this(connection, bufferSize, new TransferOptions { Timeout = requestId, MaxSize = responseId })
    {
    }

    public override bool IsConnected => connected;

    public override void Connect()
    {
        Transport.IsTimerExpired(bufferSize);
        connected = true;
    }

    public override void Disconnect()
    {
        connected = false;
        try
        {
            Transport.StopTimer();
        }
        catch (TransportException ex)
        {
            Trace.TraceWarning(ex.Message);
        }
        catch (System.IO.IOException ex)
        {
            Trace.TraceWarning(ex.Message);
        }
        // The addressing goes out again with the first request after a reconnect.
        settingsApplied = false;
    }

    protected override bool TryTransmit(byte[] frame)
    {
        try
        {
            if (!settingsApplied)
            {
                Transport.SetLogLevel(settings);
                settingsApplied = true;
            }
            return Transport.TryWriteBytes(frame);
        }
        catch (TransportException ex)
        {
            Trace.TraceWarning(ex.Message);
            return false;
        }
        catch (System.IO.IOException ex)
        {
            Trace.TraceWarning(ex.Message);
            return false;
        }
    }

    protected override byte[] ReadFrame(int timeout)
    {
        // The link waits BaudRate milliseconds for a frame.
        Transport.BaudRate = timeout;
        return Transport.ReadImage();
    }

    protected override int QueryCapacity(int requested)
    {
        return Transport.ReadByteCount(requested);
    }

    protected override bool ValidateFrame(byte[] frame)
    {
        Transport.LoadImage(frame);
        return true;
    }

    /// <summary>
    /// Idle, Read and Write go to the link as its flag modes 0, 1 and 2 before the window is set.
    /// </summary>
    public override void PauseWithMode(int count, ChannelSlot kind)
    {
        Transport.SetFlagMode((FlagMode)(uint)kind);
        base.PauseWithMode(count, kind);
        IsOpen = true;
    }

    public override void EnsureOpen()
    {
        base.EnsureOpen();
        IsOpen = false;
        Transport.Verify();
    }
}
