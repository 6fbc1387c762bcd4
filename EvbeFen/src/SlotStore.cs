using System;
using System.Text;

internal class SlotStore : ProtocolHandler2
{
    /// <summary>
    /// Sends and receives through the session's transport for one slot. The address settings are
    /// held here and applied to the transport lazily, just before the next request goes out.
    /// </summary>
    public SlotStore(IEcuSession session, int slotIndex, AddressRange2 settings) : base(session)
    {
        this.slotIndex = slotIndex;
        this.settings = settings;
    }

    /// <summary>
    /// Builds a settings object holding only the start and end of the range, with both boolean
    /// options off.
    /// </summary>
    public SlotStore(IEcuSession session, int slotIndex, ushort rangeStart, ushort rangeEnd) : this(session, slotIndex, new AddressRange2
    {
        IsExtendedId = false,
        UseExtendedAddressing = false,
        RequestId = rangeStart,
        ResponseId = rangeEnd
    })
    {
    }

    public override bool IsConnected
    {
        get
        {
            return this.connected;
        }
    }

    public override void Connect()
    {
        // The result of IsSupported is not checked, so the session counts as connected whatever it
        // returns.
        this.Transport.IsSupported(this.slotIndex);
        this.connected = true;
    }

    public override void Disconnect()
    {
        // Marked disconnected before the transport call, so the state stays disconnected even if
        // Identify fails.
        this.connected = false;
        try
        {
            this.Transport.Identify();
        }
        catch (ProtocolException2 ex)
        {
            // Failures while closing are logged and swallowed so that the settings flag below is
            // still reset.
            System.Diagnostics.Trace.TraceWarning(StringTable.GetString(61657) + ex.Message);
        }
        catch (System.IO.IOException ex2)
        {
            System.Diagnostics.Trace.TraceWarning(StringTable.GetString(61657) + ex2.Message);
        }
        // Forces the settings to be pushed again on the next request after a reconnect.
        this.settingsApplied = false;
    }

    /// <summary>
    /// Returns the previous settings so a caller can put them back later. The new ones take effect
    /// on the next request.
    /// </summary>
    public AddressRange2 SwapSettings(AddressRange2 newSettings)
    {
        AddressRange2 previous = this.settings;
        this.settings = newSettings;
        this.settingsApplied = false;
        return previous;
    }

    public AddressRange2 ReplaceSettings(ushort rangeStart, ushort rangeEnd)
    {
        AddressRange2 previous = this.settings;
        this.settings = new AddressRange2
        {
            IsExtendedId = false,
            UseExtendedAddressing = false,
            RequestId = rangeStart,
            ResponseId = rangeEnd
        };
        this.settingsApplied = false;
        return previous;
    }

    /// <summary>
    /// Applies any pending settings before writing, so each request goes out with the current
    /// address range. Protocol and I/O errors become false instead of propagating.
    /// </summary>
    protected override bool CheckResponse(byte[] request)
    {
        bool result;
        try
        {
            this.ApplySettings();
            result = this.Transport.WriteBlock(request);
        }
        catch (ProtocolException2 ex)
        {
            System.Diagnostics.Trace.TraceWarning(StringTable.GetString(63272) + ex.Message);
            result = false;
        }
        catch (System.IO.IOException ex2)
        {
            System.Diagnostics.Trace.TraceWarning(StringTable.GetString(63272) + ex2.Message);
            result = false;
        }
        return result;
    }

    protected override byte[] ReadFrame(int timeout)
    {
        // The timeout is set on the shared transport, so it also stays in force for later reads.
        this.Transport.Timeout = timeout;
        return this.Transport.ReadBlock();
    }

    protected override int GetWindowLimit(int size)
    {
        return this.Transport.ComputeChecksum(size);
    }

    protected override bool OnRequestSent(byte[] request)
    {
        this.Transport.LoadBlock(request);
        return true;
    }

    /// <summary>
    /// Maps the mode to a scan stage and snapshots it before the base class configures the window.
    /// IsInitialized is set only after both have succeeded. An unknown mode throws before the
    /// transport is touched.
    /// </summary>
    public override void ConfigureWindow(int size, Mode mode)
    {
        ScanStage stage;
        switch (mode)
        {
            case Mode.Idle:
                stage = ScanStage.Idle;
                break;
            case Mode.Read:
                stage = ScanStage.Scanning;
                break;
            case Mode.Write:
                stage = ScanStage.Complete;
                break;
            default:
                throw new ArgumentException(StringTable.GetString(63382));
        }
        this.Transport.Snapshot(stage);
        base.ConfigureWindow(size, mode);
        this.IsInitialized = true;
    }

    /// <summary>
    /// The base class runs first, then the flag is cleared, then the transport commits. This
    /// reverses ConfigureWindow.
    /// </summary>
    public override void EnsureInitialized()
    {
        base.EnsureInitialized();
        this.IsInitialized = false;
        this.Transport.Commit();
    }

    /// <summary>
    /// The reply layout is one count byte followed by count fixed-width entries. For example, count
    /// 2 with width 17 needs exactly 35 bytes. On any failure, values is null and a fault code is
    /// returned.
    /// </summary>
    public override FaultCode ReadStringTable(byte item, int width, out string[] values)
    {
        byte[] data;
        FaultCode result = this.TryExchangeByteCommand(ProtocolConstants.Service09, item, out data);
        if (result != FaultCode.Fault0)
        {
            values = null;
            return result;
        }
        // At least the count byte and one data byte must be present. A reply with count 0
        // therefore fails the length check below instead of yielding an empty array.
        if (data.Length < 2)
        {
            values = null;
            return FaultCode.Fault2;
        }
        byte count = data[0];
        // The length must match exactly. Padding or a truncated reply is rejected as Fault3.
        if ((int)count * width != data.Length - 1)
        {
            values = null;
            return FaultCode.Fault3;
        }
        values = new string[count];
        for (int i = 0; i < (int)count; i++)
        {
            int offset = 1 + i * width;
            byte[] array = ArrayExtensions.Slice<byte>(data, offset, width);
            // An entry made entirely of 0xFF bytes gets a fixed placeholder string instead of
            // being decoded.
            if (ArrayExtensions.ContainsByte(array, ProtocolConstants.FlagAll))
            {
                values[i] = StringTable.GetString(63642);
            }
            else
            {
                string text = EndianBitConverter.ReadZeroPaddedString(array, Encoding.ASCII, 0);
                // Surrounding whitespace is removed first, then trailing dashes used as padding.
                values[i] = text.Trim().TrimEnd(new char[]
                {
                    '-'
                });
            }
        }
        return FaultCode.Fault0;
    }

    /// <summary>
    /// Pushes the stored settings to the transport only once after each change. SwapSettings,
    /// ReplaceSettings and Disconnect clear the flag, so the next request sent after any of them
    /// reapplies the settings first.
    /// </summary>
    private void ApplySettings()
    {
        if (!this.settingsApplied)
        {
            this.Transport.SetPayloadKind(this.settings);
            this.settingsApplied = true;
        }
    }

    private readonly int slotIndex;

    private AddressRange2 settings;

    private bool connected;

    private bool settingsApplied;
}
