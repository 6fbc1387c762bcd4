/*
 * Wraps another ECU session and forwards every property, event and method to it unchanged. While
 * logging is on, selected operations also write a timestamped text line after the inner call
 * returns. StartLogging opens a UTF-8 writer over a caller's stream and resets the clock, and
 * StopLogging disposes the writer. Each entry goes through Log, which prefixes the milliseconds
 * elapsed since StartLogging, and byte payloads are rendered by FormatBytes. Each logging path
 * tests IsLogging first, so calls made outside a StartLogging/StopLogging pair pass through
 * without writing.
 */
using System;
using System.IO;

internal class LoggingEcuSession : IEcuSession
{
    /// <summary>
    /// The session every call is delegated to. It is fixed at construction and never null, so
    /// members use it without checks.
    /// </summary>
    readonly IEcuSession inner;
    /// <summary>
    /// Set by StartLogging, and Log measures each entry's elapsed time from it, so starting logging
    /// again restarts the count at zero.
    /// </summary>
    DateTime startTime;
    /// <summary>
    /// Null unless logging is active; StartLogging creates it, and StopLogging disposes and clears
    /// it.
    /// </summary>
    TextWriter writer;
    bool isLogging;

    /// <summary>
    /// Read-only to callers. Only StartLogging and StopLogging change it.
    /// </summary>
    public bool IsLogging
    {
        get { return isLogging; }
        private set { isLogging = value; }
    }

    /// <summary>
    /// Exposes the wrapped session, so callers can reach it directly; calls made on it bypass this
    /// wrapper's logging.
    /// </summary>
    public IEcuSession Inner
    {
        get { return inner; }
    }

    #region Constructor

    public LoggingEcuSession(IEcuSession session)
    {
        // A null session is rejected here because every forwarding member dereferences inner
        // without a check.
        if (session == null)
            throw new ArgumentNullException(StringTable.GetString(44933));

        inner = session;
    }

    #endregion //Constructor
    /// <summary>
    /// Starting twice without stopping throws rather than replacing the open writer. With leaveOpen
    /// true the stream stays open after StopLogging; otherwise disposing the writer also closes the
    /// stream. The 512 is the writer's buffer size, so written lines may stay buffered until it
    /// fills or the writer is disposed.
    /// </summary>
    public void StartLogging(Stream stream, bool leaveOpen = false)
    {
        if (IsLogging)
            throw new InvalidOperationException();
        writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 512, leaveOpen);
        IsLogging = true;
        startTime = DateTime.Now;
    }

    public void StopLogging()
    {
        if (!IsLogging)
            throw new InvalidOperationException();
        // The flag is cleared before disposing, so later calls stop logging even if Dispose throws
        // while flushing.
        IsLogging = false;

        // Dispose flushes any buffered lines to the stream before releasing the writer.
        writer.Dispose();
        writer = null;
    }

    /// <summary>
    /// Callers must check IsLogging first, because writer is null before StartLogging and after
    /// StopLogging. The text from the 44960 format, holding the elapsed milliseconds, is written
    /// without a line break, so it prefixes the message's line.
    /// </summary>
    void Log(string message)
    {
        // DateTime.Now is local wall-clock time, so elapsed values shift if the system clock
        // changes while logging.
        TimeSpan elapsed = DateTime.Now - startTime;
        writer.Write(String.Format(StringTable.GetString(44960), elapsed.TotalMilliseconds));
        writer.WriteLine(message);
    }

    #region Properties

    public string DeviceName
    {
        get { return inner.DeviceName; }
    }

    #endregion //Properties

    #region Events

    /// <summary>
    /// Handlers are attached directly to the inner session's event, so the sender they receive is
    /// whatever the inner session passes, and removing through either object detaches the same
    /// delegate.
    /// </summary>
    public event EventHandler<PacketHeader> PacketReceived
    {
        add { inner.PacketReceived += value; }
        remove { inner.PacketReceived -= value; }
    }

    public event EventHandler Opened
    {
        add { inner.Opened += value; }
        remove { inner.Opened -= value; }
    }

    public event EventHandler<byte[]> DataReceived
    {
        add { inner.DataReceived += value; }
        remove { inner.DataReceived -= value; }
    }

    public event EventHandler Closed
    {
        add { inner.Closed += value; }
        remove { inner.Closed -= value; }
    }

    public event EventHandler<Packet> HeaderReceived
    {
        add { inner.HeaderReceived += value; }
        remove { inner.HeaderReceived -= value; }
    }

    public event EventHandler<StatusLevel> StatusChanged
    {
        add { inner.StatusChanged += value; }
        remove { inner.StatusChanged -= value; }
    }

    #endregion //Events

    #region Session

    public bool IsOpen
    {
        get { return inner.IsOpen; }
    }

    public bool IsBusy
    {
        get { return inner.IsBusy; }
    }
    public bool IsConnected
    {
        get { return inner.IsConnected; }
    }

    public bool IsReady
    {
        get { return inner.IsReady; }
    }

    public int Timeout
    {
        get { return inner.Timeout; }
        // The wrapper keeps no copy of the value; reads and writes both go to the inner session.
        set { inner.Timeout = value; }
    }

    public int RetryCount
    {
        get { return inner.RetryCount; }
        set { inner.RetryCount = value; }
    }

    public int BaudRate
    {
        get { return inner.BaudRate; }
    }

    public int PortNumber
    {
        get { return inner.PortNumber; }
    }

    /// <summary>
    /// Open, Close and the other plain pass-through calls write no log entries; only the members
    /// that call Log below do.
    /// </summary>
    public bool Open(string name)
    {
        return inner.Open(name);
    }

    public void Close()
    {
        inner.Close();
    }

    public void Reset2()
    {
        inner.Reset2();
    }

    public void Start()
    {
        inner.Start();
    }

    public void Stop()
    {
        inner.Stop();
    }

    public void Flush()
    {
        inner.Flush();
    }

    public bool CheckLink()
    {
        return inner.CheckLink();
    }

    public void Pause()
    {
        inner.Pause();
    }

    public string ReadVersion()
    {
        return inner.ReadVersion();
    }

    public string ReadSerial()
    {
        return inner.ReadSerial();
    }

    public string ReadVin()
    {
        return inner.ReadVin();
    }

    public string ReadCalibrationId()
    {
        return inner.ReadCalibrationId();
    }

    public void SetWriteOption(WriteOption option)
    {
        inner.SetWriteOption(option);
    }

    public bool SelectBank(int bank)
    {
        return inner.SelectBank(bank);
    }

    public void ClearBuffer()
    {
        inner.ClearBuffer();
    }

    public int SendMessages(PacketHeader[] messages)
    {
        Int32 result = inner.SendMessages(messages);
        // Only the count the inner session reports is logged. For example, with five messages and
        // a result of 3, messages 0 to 2 are logged.
        LogMessages(messages, result);
        return result;
    }

    public void QueueMessages(PacketHeader[] messages)
    {
        inner.QueueMessages(messages);
        // The inner call returns no count, so every message in the array is logged.
        LogMessages(messages, messages.Length);
    }

    public bool WaitForAck(int timeout)
    {
        return inner.WaitForAck(timeout);
    }

    /// <summary>
    /// Logs the first count messages in array order, one line each. IsFinal picks between two
    /// formats that both take the offset and the formatted payload.
    /// </summary>
    void LogMessages(PacketHeader[] messages, int count)
    {
        if (!IsLogging)
            return;

        for (Int32 i = 0; i < count; ++i)
        {
            PacketHeader evnt = messages[i];
            if (evnt.IsFinal)
            {
                Log(String.Format(StringTable.GetString(45053), evnt.Offset, FormatBytes(evnt.Payload)));
            } else
            {
                Log(String.Format(StringTable.GetString(44604), evnt.Offset, FormatBytes(evnt.Payload)));
            }
        }
    }

    public bool TryReceive(out PacketHeader message)
    {
        bool result = inner.TryReceive(out message);

        // Nothing is logged when the receive fails, because message then holds only what the inner
        // session assigned for no result.
        if (IsLogging && result)
        {
            if (message.IsFinal)
            {
                Log(String.Format(StringTable.GetString(44694), message.Offset, FormatBytes(message.Payload)));
            } else
            {
                Log(String.Format(StringTable.GetString(44739), message.Offset, FormatBytes(message.Payload)));
            }
        }

        return result;
    }

    public void Abort()
    {
        inner.Abort();
    }

    public bool ConfigureTiming(bool enabled, uint first, uint second)
    {
        return inner.ConfigureTiming(enabled, first, second);
    }

    public bool ConfigureChecksum(bool enabled, uint first, uint second)
    {
        return inner.ConfigureChecksum(enabled, first, second);
    }

    public bool ConfigureEncryption(bool enabled, uint first, uint second)
    {
        return inner.ConfigureEncryption(enabled, first, second);
    }

    public bool ConfigureRetry(bool enabled, uint first, uint second)
    {
        return inner.ConfigureRetry(enabled, first, second);
    }

    public void Lock()
    {
        inner.Lock();
    }

    public void Unlock()
    {
        inner.Unlock();
    }

    public bool IsSupported(int feature)
    {
        return inner.IsSupported(feature);
    }

    public void Identify()
    {
        inner.Identify();
    }

    public void SetPayloadKind(AddressRange2 kind)
    {
        inner.SetPayloadKind(kind);
        // As with the other logged calls, the entry is written only after the inner call returns,
        // so a call that throws leaves no log line.
        if (IsLogging)
            Log(StringTable.GetString(44771) + kind.ToString());
    }

    public void SetBaudRate(int baudRate)
    {
        inner.SetBaudRate(baudRate);
    }

    public bool WriteBlock(byte[] data)
    {
        bool result = inner.WriteBlock(data);

        if (IsLogging)
        {
            // Success and failure are logged under different prefixes, with the same formatted
            // data either way.
            if (result)
            {
                Log(StringTable.GetString(44082) + FormatBytes(data));
            } else
            {
                Log(StringTable.GetString(44064) + FormatBytes(data));
            }
        }
        return result;
    }

    public int ComputeChecksum(int value)
    {
        return inner.ComputeChecksum(value);
    }

    public void Snapshot()
    {
        inner.Snapshot();
        if (IsLogging)
            Log(StringTable.GetString(44134));
    }

    public void Snapshot(ScanStage stage)
    {
        inner.Snapshot(stage);
        // The stage is cast to UInt32 so that its numeric value, not its name, is formatted.
        if (IsLogging)
            Log(String.Format(StringTable.GetString(37689), (UInt32)stage));
    }

    public void LoadBlock(byte[] data)
    {
        inner.LoadBlock(data);
        if (IsLogging)
            Log(StringTable.GetString(37706) + FormatBytes(data));
    }

    public void Commit()
    {
        inner.Commit();
    }

    public byte[] ReadBlock()
    {
        byte[] result = inner.ReadBlock();

        if (IsLogging)
        {
            // A null result is skipped because FormatBytes throws on null.
            if (result != null)
            {
                Log(StringTable.GetString(37745) + FormatBytes(result));
            }
        }
        return result;
    }

    public bool RequestStep(int index, TransferStep step)
    {
        return inner.RequestStep(index, step);
    }

    public void Erase()
    {
        inner.Erase();
    }

    public bool ExchangeFrame(int address, int length, ChannelKind channel,
        byte first, byte second, out byte firstReply, out byte secondReply)
    {
        bool result = inner.ExchangeFrame(address,
            length, channel, first, second, out firstReply, out secondReply);

        if (IsLogging)
        {
            // Success logs the request values plus both reply bytes. The failure entry leaves out
            // the replies and logs only the request values.
            if (result)
            {
                Log(String.Format(StringTable.GetString(37763), address, length,
                    (int)channel, first, second, firstReply, secondReply));
            } else
            {
                Log(String.Format(StringTable.GetString(37454), address, length,
                    (int)channel, first, second));
            }
        }
        return result;
    }

    public bool ValidateRange(int start, int length)
    {
        bool result = inner.ValidateRange(start, length);

        if (IsLogging)
        {
            if (result)
            {
                Log(String.Format(StringTable.GetString(37609), start, length));
            } else
            {
                Log(String.Format(StringTable.GetString(37175), start, length));
            }
        }
        return result;
    }

    public bool ApplyState(Packet state)
    {
        bool result = inner.ApplyState(state);

        if (IsLogging)
        {
            // Both outcomes log the packet's kind as an integer, its version, flags and formatted
            // payload; they differ only in the format used.
            if (result)
            {
                Log(String.Format(StringTable.GetString(37191), (int)state.Kind, state.Version,
                    state.Flags, FormatBytes(state.Payload)));
            } else
            {
                Log(String.Format(StringTable.GetString(37324), (int)state.Kind, state.Version,
                    state.Flags, FormatBytes(state.Payload)));
            }
        }
        return result;
    }

    public bool TryGetState(out Packet state)
    {
        bool result = inner.TryGetState(out state);

        // As in TryReceive, only a successful read is logged.
        if (IsLogging && result)
        {
            Log(String.Format(StringTable.GetString(36879), (int)state.Kind, state.Version,
                    state.Flags, FormatBytes(state.Payload)));
        }
        return result;
    }

    public void Suspend()
    {
        inner.Suspend();
    }

    public void Resume()
    {
        inner.Resume();
    }

    public bool IsAlive()
    {
        return inner.IsAlive();
    }

    public bool HasErrors()
    {
        return inner.HasErrors();
    }

    public void Restart()
    {
        inner.Restart();
    }

    public void ApplyConfig(ByteArrayCollection config)
    {
        inner.ApplyConfig(config);
    }

    public void SetDebug(bool enabled)
    {
        inner.SetDebug(enabled);
    }

    public void Dump()
    {
        inner.Dump();
    }

    public FrameData GetReadStatus()
    {
        return inner.GetReadStatus();
    }

    public uint GetCounter()
    {
        return inner.GetCounter();
    }

    public void SetCounter(uint counter)
    {
        inner.SetCounter(counter);
    }

    public string GetLabel()
    {
        return inner.GetLabel();
    }

    public void SetLabel(string label)
    {
        inner.SetLabel(label);
    }

    public void Sync()
    {
        inner.Sync();
    }

    public void Pump()
    {
        inner.Pump();
    }

    public int GetRevision()
    {
        return inner.GetRevision();
    }

    public void SetRevision(int revision)
    {
        inner.SetRevision(revision);
    }

    /// <summary>
    /// Lookups and stores are forwarded without logging.
    /// </summary>
    public bool TryLookup(string key, out byte kind, out UInt32 value)
    {
        return inner.TryLookup(key, out kind, out value);
    }

    public void StoreEntry(string key, byte kind, UInt32 value)
    {
        inner.StoreEntry(key, kind, value);
    }
    #endregion //Session

    /// <summary>
    /// Renders a byte array as text one byte at a time. A count of -1, the default, means the whole
    /// array, and every caller in this class uses that default.
    /// </summary>
    static string FormatBytes(byte[] data, int count = -1)
    {
        if (data == null)
            throw new ArgumentNullException(StringTable.GetString(36937));

        if (count == -1)
            count = data.Length;

        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        for (Int32 i = 0; i < count; ++i)
        {
            // The builder is empty only before the first byte, so the first byte uses one format
            // and each later byte uses the other. For three bytes that is one call with 36932 and
            // two with 36989. An empty array yields an empty string.
            if (builder.Length == 0)
                builder.Append(String.Format(StringTable.GetString(36932), data[i]));
            else
                builder.Append(String.Format(StringTable.GetString(36989), data[i]));
        }

        return builder.ToString();
    }
}
