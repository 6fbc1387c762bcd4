using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// The demo vehicle's link of the generation that uses IEcuConnection (the twin of ProtocolChannel):
/// requests go to the profile's simulated modules through a MessageHandlerRouter, and their
/// replies come back on the same channels (raw CAN, ISO-TP, K-line) and the batch sequence.
/// </summary>
internal class SerialLink : IEcuConnection
{
    public string DeviceName { get { return null; } }

    private int timeout = 2000;
    public int BaudRate
    {
        get
        {
            return this.timeout;
        }
        set
        {
            this.timeout = value;
        }
    }

    private int retryCount = 1000;
    public int Timeout
    {
        get
        {
            return this.retryCount;
        }
        set
        {
            this.retryCount = value;
        }
    }

    private int baudRate;
    public int RetryCount
    {
        get
        {
            return this.baudRate;
        }
        private set
        {
            this.baudRate = value;
        }
    }

    private int portNumber;
    public int MaxPayload
    {
        get
        {
            return this.portNumber;
        }
        private set
        {
            this.portNumber = value;
        }
    }

    private bool isOpen;
    public bool IsOpen
    {
        get
        {
            return this.isOpen;
        }
        private set
        {
            this.isOpen = value;
        }
    }

    private bool isBusy;
    public bool IsBusy
    {
        get
        {
            return this.isBusy;
        }
        private set
        {
            this.isBusy = value;
        }
    }

    private AutoResetEvent packetSignal = new AutoResetEvent(false);

    private bool isConnected;
    public bool IsReady
    {
        get
        {
            return this.isConnected;
        }
        private set
        {
            this.isConnected = value;
        }
    }

    private TransferOptions currentRange = new TransferOptions();

    private AutoResetEvent dataSignal = new AutoResetEvent(false);

    private AccessOptions currentOptions = new AccessOptions();

    private AutoResetEvent messageSignal = new AutoResetEvent(false);

    private bool isReady;
    public bool IsFaulted
    {
        get
        {
            return this.isReady;
        }
        private set
        {
            this.isReady = value;
        }
    }

    private MessageHandlerRouter router;
    public MessageHandlerRouter Transport
    {
        get
        {
            return this.router;
        }
    }

    private AutoResetEvent frameSignal = new AutoResetEvent(false);

    private ManualResetEvent finishedEvent = new ManualResetEvent(false);


    private ConcurrentQueue<Segment> packetQueue;
    private ConcurrentQueue<byte[]> dataQueue;
    private ConcurrentQueue<Packet> messageQueue;

    private bool isRunning;
    private bool loopContinuously;
    private bool stopRequested;
    private ByteArrayCollection sequence;
    private ConnectionState lastStatus;
    private ConcurrentQueue<FrameData> frameQueue;
    private SerialLink.MessageKind currentKind;
    private TransferOptions sequenceRange;
    private AccessOptions sequenceOptions;

    public event EventHandler<ConnectionState> ConnectionStateChanged;

    public event EventHandler<Segment> DataReceived;

    public event EventHandler Connected;

    public event EventHandler<Packet> StatusChanged;

    public event EventHandler<byte[]> RawFrameReceived;

    public event EventHandler Disconnected;

    public bool Connect(string name)
    {
        return true;
    }

    public SerialLink(EcuProfile profile)
    {
        this.router = new MessageHandlerRouter(profile);
    }

    /// <summary>
    /// Only RetryCount and MaxPayload are cleared here. IsOpen and the subscriptions are left
    /// unchanged.
    /// </summary>
    public void Disconnect()
    {
        this.RetryCount = 0;
        this.MaxPayload = 0;
    }

    /// <summary>
    /// Marks the channel open, which every EnsureOpen check requires. It throws if the channel is
    /// already open.
    /// </summary>
    public void Initialize()
    {
        if (this.IsOpen)
        {
            throw new InvalidOperationException();
        }
        this.IsOpen = true;
    }

    /// <summary>
    /// Marks the channel closed again. Later EnsureOpen calls will throw.
    /// </summary>
    public void StartSession()
    {
        if (!this.IsOpen)
        {
            throw new InvalidOperationException();
        }
        this.IsOpen = false;
    }

    public void EndSession()
    {
    }

    public void ResetAdapter()
    {
    }


    /// <summary>
    /// Tears down whichever of the three subscriptions (packets, bytes, values) is active. Each
    /// teardown requires its flag to be set, so the checks keep them from throwing.
    /// </summary>
    public void Flush()
    {
        this.EnsureOpen();
        this.Pause();
        if (this.IsBusy)
        {
            this.Start();
        }
        if (this.IsReady)
        {
            this.StopTimer();
        }
        if (this.IsFaulted)
        {
            this.Unlock();
        }
    }

    public string GetVersion()
    {
        this.EnsureOpen();
        return null;
    }

    public string GetSerialNumber()
    {
        this.EnsureOpen();
        return null;
    }

    public string GetEcuName()
    {
        this.EnsureOpen();
        return null;
    }

    public string GetCalibrationId()
    {
        this.EnsureOpen();
        return null;
    }

    public void SetProtocol(ProtocolKind protocol)
    {
        throw new NotSupportedException();
    }

    private int selectedBank;
    public bool CheckStatus(int bank)
    {
        this.EnsureOpen();
        if (this.IsBusy)
        {
            throw new InvalidOperationException();
        }
        // While the byte channel is connected, the bank must equal the channel passed to
        // IsTimerExpired.
        if (this.IsReady && bank != this.connectedChannel)
        {
            throw new InvalidOperationException();
        }
        this.selectedBank = bank;
        // A fresh queue is created before subscribing, so OnSignalReceived never enqueues into the
        // previous session's queue.
        this.packetQueue = new ConcurrentQueue<Segment>();
        this.router.MessageReceived += this.OnSignalReceived;
        this.IsBusy = true;
        return true;
    }

    public void Start()
    {
        this.EnsureOpen();
        if (!this.IsBusy)
        {
            throw new InvalidOperationException();
        }
        // The handler is unsubscribed before the queue is nulled, which shortens the window in
        // which the handler could see a null queue.
        this.router.MessageReceived -= this.OnSignalReceived;
        this.packetQueue = null;
        this.IsBusy = false;
    }

    private int connectedChannel;
    /// <summary>
    /// Every packet is raised on the router synchronously before Connected fires. The return
    /// value is always the full input length.
    /// </summary>
    public int SendFrames(Segment[] messages)
    {
        foreach (Segment value in messages)
        {
            this.router.BroadcastMessage(value);
        }
        EventHandler eventHandler = this.Connected;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
        return messages.Length;
    }

    public void ReceiveFrames(Segment[] messages)
    {
        foreach (Segment value in messages)
        {
            this.router.BroadcastMessage(value);
        }
        EventHandler eventHandler = this.Connected;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
    }


    /// <summary>
    /// Timeout serves as the wait in milliseconds, 1000 by default. The method returns false
    /// only after one whole wait passes with no signal.
    /// </summary>
    public bool TryDequeueFrame(out Segment message)
    {
        while (true)
        {
            if (this.packetQueue.TryDequeue(out message))
            {
                return true;
            }
            // An AutoResetEvent that was set while nobody waited stays signaled. This can cause
            // one extra empty pass, which the loop tolerates.
            bool signaled = this.packetSignal.WaitOne(this.Timeout);
            if (signaled)
            {
                continue;
            }
            break;
        }
        message = default(Segment);
        return false;
    }

    /// <summary>
    /// Discards all received packets. packetQueue is non-null only between CheckStatus and
    /// Start.
    /// </summary>
    public void ClearBuffers()
    {
        Segment result;
        while (this.packetQueue.TryDequeue(out result))
        {
        }
    }

    public bool TrySetRange(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool TryWriteRange(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool TryReadRange(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool TryVerifyRange(bool enabled, uint first, uint second)
    {
        return true;
    }

    public void Pause()
    {
    }

    public void Resume()
    {
    }

    /// <summary>
    /// Despite its name, this connects the byte channel for the given channel number and subscribes
    /// to BytesReceived. Calling it a second time while connected throws.
    /// </summary>
    public bool IsTimerExpired(int channel)
    {
        this.EnsureOpen();
        if (this.IsReady)
        {
            throw new InvalidOperationException();
        }
        this.connectedChannel = channel;
        // The queue is created before the handler is attached, for the same reason as in
        // CheckStatus.
        this.dataQueue = new ConcurrentQueue<byte[]>();
        this.router.PayloadReceived += this.OnBytesReceived;
        this.IsReady = true;
        return true;
    }

    public void StopTimer()
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException();
        }
        this.router.PayloadReceived -= this.OnBytesReceived;
        this.dataQueue = null;
        this.IsReady = false;
    }

    public void SetLogLevel(TransferOptions range)
    {
        this.EnsureOpen();
        Object obj = this.router;
        lock (obj)
        {
            this.currentRange = range;
        }
    }

    public void SetChannel(int rate)
    {
    }

    /// <summary>
    /// Sends the block tagged with the current range. Replies are matched in OnBytesReceived
    /// against that same range.
    /// </summary>
    public bool TryWriteBytes(byte[] data)
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException();
        }
        this.router.RoutePayload(this.currentRange, data);
        EventHandler eventHandler = this.Disconnected;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
        return true;
    }

    public int ReadByteCount(int length)
    {
        return 0;
    }

    public void ResetCounters()
    {
        throw new NotSupportedException();
    }

    public void SetFlagMode(FlagMode mode)
    {
        throw new NotSupportedException();
    }

    public void LoadImage(byte[] data)
    {
        throw new NotSupportedException();
    }

    public void Verify()
    {
        throw new NotSupportedException();
    }

    public byte[] ReadImage()
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException();
        }
        while (true)
        {
            byte[] result;
            if (this.dataQueue.TryDequeue(out result))
            {
                return result;
            }
            // Each empty dequeue waits up to BaudRate (2000 ms by default). A null return means no
            // matching block arrived within one such wait.
            bool flag = this.dataSignal.WaitOne(this.BaudRate);
            if (!flag)
            {
                break;
            }
        }
        return null;
    }

    private int currentStep;
    public bool TryLock(int step)
    {
        this.EnsureOpen();
        if (this.IsFaulted)
        {
            throw new InvalidOperationException();
        }
        this.currentStep = step;
        // The message queue is created before ValueReceived is attached.
        this.messageQueue = new ConcurrentQueue<Packet>();
        this.router.ControlReceived += this.OnValueReceived;
        this.IsFaulted = true;
        return true;
    }

    public void Unlock()
    {
        this.EnsureOpen();
        if (!this.IsFaulted)
        {
            throw new InvalidOperationException();
        }
        this.router.ControlReceived -= this.OnValueReceived;
        this.messageQueue = null;
        this.IsFaulted = false;
    }

    public bool TryExchange(int first, int second, TransferMode kind, byte requestHigh, byte requestLow, out byte responseHigh, out byte responseLow)
    {
        this.EnsureOpen();
        if (!this.IsFaulted)
        {
            throw new InvalidOperationException();
        }
        // The reply bytes come straight from the router. This method keeps no local queue.
        return this.router.TryForwardRequest(first, second, kind, requestHigh, requestLow, out responseHigh, out responseLow);
    }

    public bool TryAdjust(int start, int length)
    {
        throw new NotSupportedException();
    }

    public bool TrySetOption(Packet header)
    {
        this.EnsureOpen();
        if (!this.IsFaulted)
        {
            throw new InvalidOperationException();
        }
        Object obj = this.router;
        // The options are stored under the router lock before the request is sent. A reply that
        // arrives immediately is then matched against the new options.
        lock (obj)
        {
            this.currentOptions = new AccessOptions
            {
                Version = header.Version,
                Flags = header.Flags,
                Kind = header.Kind,
                IsCompressed = header.IsCompressed
            };
        }
        this.router.RouteControl(header);
        return true;
    }

    public bool TryGetOption(out Packet header)
    {
        this.EnsureOpen();
        if (!this.IsFaulted)
        {
            throw new InvalidOperationException();
        }
        while (true)
        {
            if (this.messageQueue.TryDequeue(out header))
            {
                return true;
            }
            // The same BaudRate wait applies here. A false result leaves header at its default
            // value.
            bool flag = this.messageSignal.WaitOne(this.BaudRate);
            if (!flag)
            {
                break;
            }
        }
        return false;
    }

    public void Calibrate()
    {
        this.EnsureOpen();
        this.Flush();
    }

    public void Reboot()
    {
        this.EnsureOpen();
        this.Flush();
    }

    public bool IsAuthenticated()
    {
        this.EnsureOpen();
        return true;
    }

    public bool CanRead()
    {
        this.EnsureOpen();
        return false;
    }

    public void Reinitialize()
    {
        throw new InvalidOperationException();
    }

    public void ApplyProfile(ByteArrayCollection config)
    {
        this.EnsureOpen();
        if (this.isRunning)
        {
            throw new InvalidOperationException();
        }
        // An empty sequence is rejected because RunSequence indexes Items[0] straight away.
        if (config.Items.Count == 0)
        {
            throw new ArgumentException();
        }
        // The first item must be a marker. The loop then has a range or options selected before it
        // sends any payload.
        if (config.Items[0] is byte[])
        {
            throw new ArgumentException();
        }
        this.sequence = config;
    }

    public void SetEnabled(bool continuous)
    {
        this.EnsureOpen();
        if (this.isRunning)
        {
            throw new InvalidOperationException();
        }
        // A new frame queue is created for each run, so frames left from an earlier run are
        // dropped. finishedEvent is reset before isRunning is set, so a waiter cannot see the
        // previous run's completion.
        this.frameQueue = new ConcurrentQueue<FrameData>();
        this.finishedEvent.Reset();
        this.loopContinuously = continuous;
        this.stopRequested = false;
        this.isRunning = true;
        // The task is not awaited. Callers learn about its progress only through GetStatus,
        // ConnectionStateChanged and Save.
        TaskExtensions.Forget(Task.Run(new Action(this.RunSequence)));
    }

    /// <summary>
    /// Requests a stop and blocks until RunSequence sets finishedEvent. A continuous run completes
    /// its current item before it checks the flag.
    /// </summary>
    public void Save()
    {
        this.EnsureOpen();
        this.stopRequested = true;
        this.finishedEvent.WaitOne();
    }

    /// <summary>
    /// Blocks until a frame is available or the run has finished. Queued frames are always drained
    /// before the finish is reported, because the dequeue is attempted before each wait.
    /// </summary>
    public FrameData GetStatus()
    {
        this.EnsureOpen();
        WaitHandle[] waitHandles = new WaitHandle[] { this.frameSignal, this.finishedEvent };
        while (true)
        {
            FrameData result;
            if (this.frameQueue.TryDequeue(out result))
            {
                return result;
            }
            int signaled = WaitHandle.WaitAny(waitHandles);
            // WaitAny returns index 1 for finishedEvent. Index 0 is frameSignal, which only
            // prompts another dequeue attempt.
            if (signaled != 1)
            {
                continue;
            }
            break;
        }
        // Reached only after the run has finished and no frames remain. The message carries
        // lastStatus as its integer value.
        throw new Exception(this.lastStatus.ToString());
    }

    /// <summary>
    /// Runs on a pool thread started by SetEnabled. TransferOptions and AccessOptions items are
    /// markers: each one switches the mode for the byte[] items after it. A byte[] item is sent and
    /// its reply collected. When the index wraps past the last item, one FrameData holding all
    /// replies from that pass is queued.
    /// </summary>
    private void RunSequence()
    {
        try
        {
            int index = 0;
            DateTime now = DateTime.Now;
            List<byte[]> list = new List<byte[]>();
            while (!this.stopRequested)
            {
                object obj = this.sequence.Items[index];
                byte[] item;
                if (obj is TransferOptions)
                {
                    this.sequenceRange = (TransferOptions)obj;
                    this.currentKind = SerialLink.MessageKind.Command;
                }
                else if (obj is AccessOptions)
                {
                    this.sequenceOptions = (AccessOptions)obj;
                    this.currentKind = SerialLink.MessageKind.Query;
                }
                else
                {
                    if (!(obj is byte[]))
                    {
                        throw new Exception();
                    }
                    item = (byte[])obj;
                    SerialLink.MessageKind kind = this.currentKind;
                    if (kind == SerialLink.MessageKind.Command)
                    {
                        this.SetLogLevel(this.sequenceRange);
                        this.TryWriteBytes(item);
                        item = this.ReadImage();
                        this.ValidateResponse(item);
                        list.Add(item);
                    }
                    else if (kind == SerialLink.MessageKind.Query)
                    {
                        Packet value = new Packet
                        {
                            Version = this.sequenceOptions.Version,
                            Flags = this.sequenceOptions.Flags,
                            Kind = this.sequenceOptions.Kind,
                            IsCompressed = this.sequenceOptions.IsCompressed,
                            Payload = item
                        };
                        this.TrySetOption(value);
                        Packet value2;
                        this.TryGetOption(out value2);
                        this.ValidateResponse(value2.Payload);
                        list.Add(value2.Payload);
                    }
                    else
                    {
                        throw new Exception();
                    }
                }
                index++;
                TimeSpan timeSpan;
                if (index >= this.sequence.Items.Count)
                {
                    // The start time is taken once per run, not once per pass. The elapsed value
                    // therefore grows across passes. For example, passes that end at 120 ms and
                    // 250 ms after start yield frames stamped 120 and 250, not 120 and 130.
                    timeSpan = DateTime.Now - now;
                    // The cast truncates fractional milliseconds, so 120.9 ms is recorded as 120.
                    this.frameQueue.Enqueue(new FrameData((uint)timeSpan.TotalMilliseconds, list.ToArray()));
                    this.frameSignal.Set();
                    index = 0;
                    list.Clear();
                    // In single-shot mode the loop ends after exactly one full pass. In continuous
                    // mode it ends only when Save sets stopRequested.
                    if (!this.loopContinuously)
                    {
                        this.stopRequested = true;
                    }
                }
            }
            // Low is reported only when the loop ends through stopRequested, not through a
            // validation failure.
            this.lastStatus = ConnectionState.Disconnected;
            EventHandler<ConnectionState> eventHandler = this.ConnectionStateChanged;
            if (eventHandler != null)
            {
                eventHandler(this, this.lastStatus);
            }
        }
        catch (SerialLink.NullPayloadException)
        {
            this.lastStatus = ConnectionState.Connected;
            EventHandler<ConnectionState> eventHandler2 = this.ConnectionStateChanged;
            if (eventHandler2 != null)
            {
                eventHandler2(this, this.lastStatus);
            }
        }
        catch (SerialLink.ReservedMarkerException)
        {
            this.lastStatus = ConnectionState.Faulted;
            EventHandler<ConnectionState> eventHandler3 = this.ConnectionStateChanged;
            if (eventHandler3 != null)
            {
                eventHandler3(this, this.lastStatus);
            }
        }
        finally
        {
            // These run after either catch block as well. Save and GetStatus rely on finishedEvent
            // being set once the run ends.
            this.isRunning = false;
            this.finishedEvent.Set();
        }
    }

    /// <summary>
    /// A null reply maps to High and a reply starting with 127 maps to Critical, both through
    /// RunSequence's catch blocks. An empty reply throws a plain Exception, which neither catch
    /// block handles.
    /// </summary>
    private void ValidateResponse(byte[] response)
    {
        if (response == null)
        {
            throw new SerialLink.NullPayloadException();
        }
        if (response.Length == 0)
        {
            throw new Exception();
        }
        if (response[0] == 127)
        {
            throw new SerialLink.ReservedMarkerException();
        }
    }

    public uint GetCounter()
    {
        throw new NotSupportedException();
    }

    public void SetCounter(uint counter)
    {
        throw new NotSupportedException();
    }

    public string GetLabel()
    {
        throw new NotSupportedException();
    }

    public void SetLabel(string label)
    {
        throw new NotSupportedException();
    }

    public void Skip()
    {
    }

    public void Rewind()
    {
    }

    public int GetIndex()
    {
        throw new NotSupportedException();
    }

    public void SetIndex(int revision)
    {
        throw new NotSupportedException();
    }

    public bool TryGetInfo(string key, out byte kind, out uint value)
    {
        throw new NotSupportedException();
    }

    public void WriteInfo(string key, byte kind, uint value)
    {
        throw new NotSupportedException();
    }

    private void EnsureOpen()
    {
        if (!this.IsOpen)
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Runs on the router's thread. The packet is queued before the signal is set, so a woken
    /// TryReceive finds it.
    /// </summary>
    private void OnSignalReceived(object sender, Segment packet)
    {
        this.packetQueue.Enqueue(packet);
        this.packetSignal.Set();
        EventHandler<Segment> eventHandler = this.DataReceived;
        if (eventHandler != null)
        {
            eventHandler(this, packet);
        }
    }

    /// <summary>
    /// Runs on the router's thread. A payload is queued only when its State equals the range most
    /// recently set by SetLogLevel. Replies for other ranges are silently ignored.
    /// </summary>
    private void OnBytesReceived(object sender, PayloadBlock payload)
    {
        TransferOptions range;
        Object obj = this.router;
        // The router object serves as the shared lock with SetLogLevel, so the range is read as
        // one consistent value.
        lock (obj)
        {
            range = this.currentRange;
        }
        if (payload.Header.Equals(range))
        {
            this.dataQueue.Enqueue(payload.Data);
            this.dataSignal.Set();
            EventHandler<byte[]> eventHandler = this.RawFrameReceived;
            if (eventHandler != null)
            {
                eventHandler(this, payload.Data);
            }
        }
    }

    /// <summary>
    /// Queues a reply only when its options equal those last sent by ApplyState. Other replies are
    /// dropped.
    /// </summary>
    private void OnValueReceived(object sender, SegmentPair pair)
    {
        AccessOptions options;
        Object obj = this.router;
        lock (obj)
        {
            options = this.currentOptions;
        }
        if (pair.First.Equals(options))
        {
            this.messageQueue.Enqueue(pair.Second);
            this.messageSignal.Set();
            EventHandler<Packet> eventHandler = this.StatusChanged;
            if (eventHandler != null)
            {
                eventHandler(this, pair.Second);
            }
        }
    }

    private enum MessageKind
    {
        Command,
        Query
    }

    private class NullPayloadException : Exception
    {
    }

    private class ReservedMarkerException : Exception
    {
    }
}
