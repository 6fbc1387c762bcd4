/*
 * Wraps another IEcuConnection and passes every property, event and method straight through to it,
 * writing timestamped text lines for some operations while logging is on. BeginLogging opens a
 * UTF-8 writer over a caller's stream and records the start time. Each logged line gets an
 * elapsed-milliseconds prefix from Log. EndLogging disposes that writer. Logging happens only
 * after the inner call returns, so failures thrown by the inner connection are never logged.
 * Events and most methods never write to the log.
 */
using System;
using System.IO;
using System.Text;

internal class LoggingConnection : IEcuConnection
{
    /// <summary>
    /// Target of every forwarded call; set once by the constructor and never null afterwards.
    /// </summary>
    private IEcuConnection inner;

    /// <summary>
    /// Reference point for the elapsed time written at the start of each log line; reset by every
    /// BeginLogging call.
    /// </summary>
    private DateTime startTime;

    /// <summary>
    /// Non-null exactly while isLogging is true; every logging path checks IsLogging before Log
    /// touches it.
    /// </summary>
    private TextWriter writer;

    private bool isLogging;

    public bool IsLogging
    {
        get
        {
            return isLogging;
        }
        private set
        {
            isLogging = value;
        }
    }

    /// <summary>
    /// A null connection is rejected here, so the forwarding members can use inner without null
    /// checks.
    /// </summary>
    public LoggingConnection(IEcuConnection connection)
    {
        if (connection == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(31600));
        }
        inner = connection;
    }

    /// <summary>
    /// Begin and End must alternate: a second BeginLogging without EndLogging throws, and so does
    /// EndLogging when logging is off.
    /// </summary>
    public void BeginLogging(Stream stream, bool leaveOpen = false)
    {
        if (IsLogging)
        {
            throw new InvalidOperationException();
        }
        // The 512-character buffer means lines can sit unwritten in memory until the buffer fills
        // or EndLogging disposes the writer. When leaveOpen is false, disposing the writer also
        // closes the caller's stream.
        writer = new StreamWriter(stream, Encoding.UTF8, 512, leaveOpen);
        IsLogging = true;
        startTime = DateTime.Now;
    }

    public void EndLogging()
    {
        if (!IsLogging)
        {
            throw new InvalidOperationException();
        }
        // The flag is cleared before the writer is disposed and nulled, so wrapper calls made
        // afterwards skip Log instead of using a dead writer.
        IsLogging = false;
        writer.Dispose();
        writer = null;
    }

    /// <summary>
    /// Writes the elapsed milliseconds since BeginLogging and then the message. Callers must check
    /// IsLogging first, because the writer is null when logging is off.
    /// </summary>
    private void Log(string message)
    {
        // Uses wall-clock DateTime.Now, so a clock change during a session shifts the times. For
        // example, a call 1.5 seconds after BeginLogging passes 1500 to the prefix format.
        TimeSpan timeSpan = DateTime.Now - startTime;
        // The prefix is written without a newline so the message that follows ends up on the same
        // line.
        writer.Write(string.Format(ResourceText.GetString(31587), timeSpan.TotalMilliseconds));
        writer.WriteLine(message);
    }

    public string DeviceName
    {
        get
        {
            return inner.DeviceName;
        }
    }

    public event EventHandler<Segment> DataReceived
    {
        // Handlers are added to and removed from the inner connection itself, so received data
        // that reaches subscribers this way is never logged by the wrapper.
        add
        {
            inner.DataReceived += value;
        }
        remove
        {
            inner.DataReceived -= value;
        }
    }

    public event EventHandler Connected
    {
        add
        {
            inner.Connected += value;
        }
        remove
        {
            inner.Connected -= value;
        }
    }

    public event EventHandler<byte[]> RawFrameReceived
    {
        add
        {
            inner.RawFrameReceived += value;
        }
        remove
        {
            inner.RawFrameReceived -= value;
        }
    }

    public event EventHandler Disconnected
    {
        add
        {
            inner.Disconnected += value;
        }
        remove
        {
            inner.Disconnected -= value;
        }
    }

    public event EventHandler<Packet> StatusChanged
    {
        add
        {
            inner.StatusChanged += value;
        }
        remove
        {
            inner.StatusChanged -= value;
        }
    }

    public event EventHandler<ConnectionState> ConnectionStateChanged
    {
        add
        {
            inner.ConnectionStateChanged += value;
        }
        remove
        {
            inner.ConnectionStateChanged -= value;
        }
    }

    public bool IsOpen
    {
        get
        {
            return inner.IsOpen;
        }
    }

    public bool IsBusy
    {
        get
        {
            return inner.IsBusy;
        }
    }

    public bool IsReady
    {
        get
        {
            return inner.IsReady;
        }
    }

    public bool IsFaulted
    {
        get
        {
            return inner.IsFaulted;
        }
    }

    public int BaudRate
    {
        get
        {
            return inner.BaudRate;
        }
        set
        {
            inner.BaudRate = value;
        }
    }

    public int Timeout
    {
        get
        {
            return inner.Timeout;
        }
        set
        {
            inner.Timeout = value;
        }
    }

    public int MaxPayload
    {
        get
        {
            return inner.MaxPayload;
        }
    }

    public int RetryCount
    {
        get
        {
            return inner.RetryCount;
        }
    }

    public bool Connect(string address)
    {
        return inner.Connect(address);
    }

    public void Disconnect()
    {
        inner.Disconnect();
    }

    public void Initialize()
    {
        inner.Initialize();
    }

    public void StartSession()
    {
        inner.StartSession();
    }

    public void EndSession()
    {
        inner.EndSession();
    }

    public void ResetAdapter()
    {
        inner.ResetAdapter();
    }

    public void Flush()
    {
        inner.Flush();
    }

    public string GetVersion()
    {
        return inner.GetVersion();
    }

    public string GetSerialNumber()
    {
        return inner.GetSerialNumber();
    }

    public string GetEcuName()
    {
        return inner.GetEcuName();
    }

    public string GetCalibrationId()
    {
        return inner.GetCalibrationId();
    }

    public void SetProtocol(ProtocolKind protocol)
    {
        inner.SetProtocol(protocol);
    }

    public bool CheckStatus(int code)
    {
        return inner.CheckStatus(code);
    }

    public void Start()
    {
        inner.Start();
    }

    /// <summary>
    /// Logging runs after the send, and only the first 'sent' entries are written. For example, if
    /// 3 of 5 frames are sent, frames[0] to frames[2] are logged, which relies on 'sent' not
    /// exceeding frames.Length.
    /// </summary>
    public int SendFrames(Segment[] frames)
    {
        int sent = inner.SendFrames(frames);
        LogFrames(frames, sent);
        return sent;
    }

    public void ReceiveFrames(Segment[] frames)
    {
        // The array is logged after the inner call has filled it, and every entry is written
        // whatever the inner call did with it.
        inner.ReceiveFrames(frames);
        LogFrames(frames, frames.Length);
    }

    /// <summary>
    /// Writes one line per frame: complete and incomplete segments use different format strings,
    /// and both include the offset and the hex payload. A null payload makes ToHex throw.
    /// </summary>
    private void LogFrames(Segment[] frames, int count)
    {
        if (!IsLogging)
        {
            return;
        }
        for (int i = 0; i < count; i++)
        {
            Segment segment = frames[i];
            if (segment.IsComplete)
            {
                Log(string.Format(ResourceText.GetString(31583), segment.Offset, ToHex(segment.Payload)));
            }
            else
            {
                Log(string.Format(ResourceText.GetString(31544), segment.Offset, ToHex(segment.Payload)));
            }
        }
    }

    public bool TryDequeueFrame(out Segment frame)
    {
        // The frame is logged only when dequeuing succeeded, because on failure its contents are
        // whatever the inner call left in the out value.
        bool result = inner.TryDequeueFrame(out frame);
        if (IsLogging & result)
        {
            if (frame.IsComplete)
            {
                Log(string.Format(ResourceText.GetString(31525), frame.Offset, ToHex(frame.Payload)));
            }
            else
            {
                Log(string.Format(ResourceText.GetString(31502), frame.Offset, ToHex(frame.Payload)));
            }
        }
        return result;
    }

    public void ClearBuffers()
    {
        inner.ClearBuffers();
    }

    /// <summary>
    /// The four range operations are forwarded as they are and write nothing to the log, whatever
    /// their result.
    /// </summary>
    public bool TrySetRange(bool flag, uint start, uint length)
    {
        return inner.TrySetRange(flag, start, length);
    }

    public bool TryWriteRange(bool flag, uint start, uint length)
    {
        return inner.TryWriteRange(flag, start, length);
    }

    public bool TryReadRange(bool flag, uint start, uint length)
    {
        return inner.TryReadRange(flag, start, length);
    }

    public bool TryVerifyRange(bool flag, uint start, uint length)
    {
        return inner.TryVerifyRange(flag, start, length);
    }

    public void Pause()
    {
        inner.Pause();
    }

    public void Resume()
    {
        inner.Resume();
    }

    public bool IsTimerExpired(int timer)
    {
        return inner.IsTimerExpired(timer);
    }

    public void StopTimer()
    {
        inner.StopTimer();
    }

    public void SetLogLevel(TransferOptions options)
    {
        // The setting is applied first and then logged using the options value's ToString text.
        inner.SetLogLevel(options);
        if (IsLogging)
        {
            Log(ResourceText.GetString(30955) + options.ToString());
        }
    }

    public void SetChannel(int channel)
    {
        inner.SetChannel(channel);
    }

    public bool TryWriteBytes(byte[] data)
    {
        // The bytes are logged on both success and failure, with a different prefix for each
        // outcome. Null data while logging makes ToHex throw after the write attempt.
        bool result = inner.TryWriteBytes(data);
        if (IsLogging)
        {
            if (result)
            {
                Log(ResourceText.GetString(30921) + ToHex(data));
            }
            else
            {
                Log(ResourceText.GetString(30919) + ToHex(data));
            }
        }
        return result;
    }

    public int ReadByteCount(int count)
    {
        return inner.ReadByteCount(count);
    }

    public void ResetCounters()
    {
        inner.ResetCounters();
        if (IsLogging)
        {
            Log(ResourceText.GetString(30892));
        }
    }

    public void SetFlagMode(FlagMode mode)
    {
        inner.SetFlagMode(mode);
        if (IsLogging)
        {
            // The mode is cast to uint so its numeric value, not a name, goes into the format.
            Log(string.Format(ResourceText.GetString(30866), (uint)mode));
        }
    }

    public void LoadImage(byte[] image)
    {
        // The whole image is logged as one hex line after loading, so large images produce very
        // long lines.
        inner.LoadImage(image);
        if (IsLogging)
        {
            Log(ResourceText.GetString(30838) + ToHex(image));
        }
    }

    public void Verify()
    {
        inner.Verify();
    }

    public byte[] ReadImage()
    {
        byte[] array = inner.ReadImage();
        // The null check keeps ToHex from throwing when the inner read returns no image; the array
        // itself is returned unchanged.
        if (IsLogging && array != null)
        {
            Log(ResourceText.GetString(30813) + ToHex(array));
        }
        return array;
    }

    public bool TryLock(int timeout)
    {
        return inner.TryLock(timeout);
    }

    public void Unlock()
    {
        inner.Unlock();
    }

    public bool TryExchange(int address, int length, TransferMode mode, byte first, byte second, out byte firstResult, out byte secondResult)
    {
        // On success, the line holds the five inputs plus both out values (seven format
        // arguments). On failure, only the five inputs are logged, because the out values are not
        // written to the log then.
        bool result = inner.TryExchange(address, length, mode, first, second, out firstResult, out secondResult);
        if (IsLogging)
        {
            if (result)
            {
                Log(string.Format(ResourceText.GetString(30795), address, length, (int)mode, first, second, firstResult, secondResult));
            }
            else
            {
                Log(string.Format(ResourceText.GetString(31211), address, length, (int)mode, first, second));
            }
        }
        return result;
    }

    public bool TryAdjust(int first, int second)
    {
        // Both arguments are logged either way; only the format string differs between success and
        // failure.
        bool result = inner.TryAdjust(first, second);
        if (IsLogging)
        {
            if (result)
            {
                Log(string.Format(ResourceText.GetString(31130), first, second));
            }
            else
            {
                Log(string.Format(ResourceText.GetString(31091), first, second));
            }
        }
        return result;
    }

    public bool TrySetOption(Packet packet)
    {
        // Kind is cast to int, and Flags, Version and the hex Payload follow it. A null Payload
        // while logging makes ToHex throw after the inner call.
        bool result = inner.TrySetOption(packet);
        if (IsLogging)
        {
            if (result)
            {
                Log(string.Format(ResourceText.GetString(31043), (int)packet.Kind, packet.Flags, packet.Version, ToHex(packet.Payload)));
            }
            else
            {
                Log(string.Format(ResourceText.GetString(30999), (int)packet.Kind, packet.Flags, packet.Version, ToHex(packet.Payload)));
            }
        }
        return result;
    }

    public bool TryGetOption(out Packet packet)
    {
        // Only a packet that was actually obtained is logged; on failure the out packet is not
        // read here.
        bool result = inner.TryGetOption(out packet);
        if (IsLogging & result)
        {
            Log(string.Format(ResourceText.GetString(32466), (int)packet.Kind, packet.Flags, packet.Version, ToHex(packet.Payload)));
        }
        return result;
    }

    /// <summary>
    /// Calls from here through WriteInfo are forwarded as they are and never write to the log.
    /// </summary>
    public void Calibrate()
    {
        inner.Calibrate();
    }

    public void Reboot()
    {
        inner.Reboot();
    }

    public bool IsAuthenticated()
    {
        return inner.IsAuthenticated();
    }

    public bool CanRead()
    {
        return inner.CanRead();
    }

    public void Reinitialize()
    {
        inner.Reinitialize();
    }

    public void ApplyProfile(ByteArrayCollection profile)
    {
        inner.ApplyProfile(profile);
    }

    public void SetEnabled(bool enabled)
    {
        inner.SetEnabled(enabled);
    }

    public void Save()
    {
        inner.Save();
    }

    public FrameData GetStatus()
    {
        return inner.GetStatus();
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

    public void Rewind()
    {
        inner.Rewind();
    }

    public void Skip()
    {
        inner.Skip();
    }

    public int GetIndex()
    {
        return inner.GetIndex();
    }

    public void SetIndex(int index)
    {
        inner.SetIndex(index);
    }

    public bool TryGetInfo(string key, out byte kind, out uint value)
    {
        return inner.TryGetInfo(key, out kind, out value);
    }

    public void WriteInfo(string key, byte kind, uint value)
    {
        inner.WriteInfo(key, kind, value);
    }

    /// <summary>
    /// Converts bytes to text one format call at a time. A length of -1 means the whole array; any
    /// other value converts that many bytes from index 0, and a value beyond data.Length fails on
    /// the array access.
    /// </summary>
    private static string ToHex(byte[] data, int length = -1)
    {
        if (data == null)
        {
            throw new ArgumentNullException(ResourceText.GetString(32422));
        }
        if (length == -1)
        {
            length = data.Length;
        }
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < length; i++)
        {
            byte b = data[i];
            // The first byte uses one format string and every later byte another. For example,
            // three bytes produce one call of the first format and two of the second.
            if (stringBuilder.Length == 0)
            {
                stringBuilder.Append(string.Format(ResourceText.GetString(32413), b));
            }
            else
            {
                stringBuilder.Append(string.Format(ResourceText.GetString(32402), b));
            }
        }
        return stringBuilder.ToString();
    }
}
