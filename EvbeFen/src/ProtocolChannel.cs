/*
 * Adapts a ChannelRouter to the IEcuSession interface: many calls do nothing, return a fixed value
 * or throw NotSupportedException. The working parts open three receive subscriptions on the router
 * and run a scripted request sequence. Each subscription pairs a router event with a private
 * handler that filters incoming items, enqueues them in a ConcurrentQueue and sets an
 * AutoResetEvent, so the blocking readers TryReceive, ReadBlock and TryGetState can drain the
 * queue and wait with a timeout. Reset2 must run first, because EnsureOpen guards the working
 * calls. ApplyConfig stores a sequence, SetDebug runs it on a background task that posts FrameData
 * for GetReadStatus, and Dump stops the run and waits for it to end.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Util;


/// <summary>
/// Holds three independent receive modes, tracked by IsBusy, IsConnected and IsReady, each switched
/// on by one method and off by its pair; Pause switches off whichever of them are on.
/// </summary>
internal class ProtocolChannel : IEcuSession
{
    /// <summary>
    /// Always null; no device name is kept.
    /// </summary>
    public string DeviceName { get { return null; } }

    /// <summary>
    /// Wait in milliseconds that ReadBlock and TryGetState pass to each WaitOne before giving up
    /// with null or false.
    /// </summary>
    private int timeout = 2000;
    public int Timeout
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

    /// <summary>
    /// TryReceive passes this value to WaitOne as a timeout in milliseconds; nothing counts
    /// attempts with it.
    /// </summary>
    private int retryCount = 1000;
    public int RetryCount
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
    public int BaudRate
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
    public int PortNumber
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

    /// <summary>
    /// Set by Reset2 and cleared by Start; EnsureOpen throws while it is false, so the guarded
    /// public operations need Reset2 first.
    /// </summary>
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

    /// <summary>
    /// True while the packet subscription from SelectBank is active; ClearBuffer clears it.
    /// </summary>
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

    /// <summary>
    /// Set by OnSignalReceived after each enqueue into packetQueue and waited on by TryReceive.
    /// Being auto-reset, one Set releases one wait, so readers dequeue before waiting to pick up
    /// items that arrived while nobody was waiting.
    /// </summary>
    private AutoResetEvent packetSignal = new AutoResetEvent(false);

    /// <summary>
    /// True while the byte subscription from IsSupported is active; Identify clears it. That call
    /// also fixes connectedChannel, which SelectBank must then match.
    /// </summary>
    private bool isConnected;
    public bool IsConnected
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

    /// <summary>
    /// Filter for OnBytesReceived and target of WriteBlock; read and written under a lock on router
    /// because OnBytesReceived reads it on whichever thread raises BytesReceived.
    /// </summary>
    private AddressRange2 currentRange = new AddressRange2();

    private AutoResetEvent dataSignal = new AutoResetEvent(false);

    /// <summary>
    /// Filter for OnValueReceived, replaced by ApplyState before each request and guarded by the
    /// same lock on router.
    /// </summary>
    private AccessOptions currentOptions = new AccessOptions();

    private AutoResetEvent messageSignal = new AutoResetEvent(false);

    /// <summary>
    /// True while the value subscription from RequestStep is active; Erase clears it.
    /// ExchangeFrame, ApplyState and TryGetState require it.
    /// </summary>
    private bool isReady;
    public bool IsReady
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

    private ChannelRouter router;
    public ChannelRouter Transport
    {
        get
        {
            return this.router;
        }
    }

    private AutoResetEvent frameSignal = new AutoResetEvent(false);

    /// <summary>
    /// Manual-reset, so once RunSequence sets it in its finally block it stays set until the next
    /// SetDebug resets it; Dump and GetReadStatus both wait on it.
    /// </summary>
    private ManualResetEvent finishedEvent = new ManualResetEvent(false);

    private EventHandler<StatusLevel> statusChanged;
    private EventHandler<PacketHeader> packetReceived;
    private EventHandler messagesSent;
    private EventHandler<Packet> messageReceived;
    private EventHandler<byte[]> dataReceived;
    private EventHandler dataSent;

    /// <summary>
    /// Each queue exists only while its subscription is active and is set to null when it ends, so
    /// the matching reader needs that subscription to be on.
    /// </summary>
    private ConcurrentQueue<PacketHeader> packetQueue;
    private ConcurrentQueue<byte[]> dataQueue;
    private ConcurrentQueue<Packet> messageQueue;

    /// <summary>
    /// Run-state flags shared between the caller's thread and the RunSequence task: isRunning
    /// blocks ApplyConfig and SetDebug while a run is in progress, and stopRequested is polled once
    /// per item.
    /// </summary>
    private bool isRunning;
    private bool loopContinuously;
    private bool stopRequested;
    private ByteArrayCollection sequence;
    /// <summary>
    /// Outcome of the last run: Low on a normal end, High on a null reply, Critical on a reply
    /// starting with 127. StatusChanged reports it, and GetReadStatus appends it to its exception
    /// text.
    /// </summary>
    private StatusLevel lastStatus;
    private ConcurrentQueue<FrameData> frameQueue;
    /// <summary>
    /// Chosen by the last range or options item in the sequence and applied to each byte array that
    /// follows it.
    /// </summary>
    private ProtocolChannel.MessageKind currentKind;
    private AddressRange2 sequenceRange;
    private AccessOptions sequenceOptions;

    /// <summary>
    /// Lock-free subscription: the loop builds a new delegate list from a snapshot and publishes it
    /// with CompareExchange, retrying when another thread changed the field in between, so no add
    /// or remove is lost. The other events use the same pattern.
    /// </summary>
    public event EventHandler<StatusLevel> StatusChanged
    {
        add
        {
            EventHandler<StatusLevel> previous;
            EventHandler<StatusLevel> current = this.statusChanged;
            do
            {
                previous = current;
                EventHandler<StatusLevel> combined = (EventHandler<StatusLevel>)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<StatusLevel>>(ref this.statusChanged, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler<StatusLevel> previous;
            EventHandler<StatusLevel> current = this.statusChanged;
            do
            {
                previous = current;
                EventHandler<StatusLevel> combined = (EventHandler<StatusLevel>)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<StatusLevel>>(ref this.statusChanged, combined, previous);
            }
            while (current != previous);
        }
    }

    public event EventHandler<PacketHeader> PacketReceived
    {
        add
        {
            EventHandler<PacketHeader> previous;
            EventHandler<PacketHeader> current = this.packetReceived;
            do
            {
                previous = current;
                EventHandler<PacketHeader> combined = (EventHandler<PacketHeader>)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<PacketHeader>>(ref this.packetReceived, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler<PacketHeader> previous;
            EventHandler<PacketHeader> current = this.packetReceived;
            do
            {
                previous = current;
                EventHandler<PacketHeader> combined = (EventHandler<PacketHeader>)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<PacketHeader>>(ref this.packetReceived, combined, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Backed by messagesSent, which SendMessages and QueueMessages raise after passing every
    /// header to the router.
    /// </summary>
    public event EventHandler Opened
    {
        add
        {
            EventHandler previous;
            EventHandler current = this.messagesSent;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.messagesSent, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler previous;
            EventHandler current = this.messagesSent;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.messagesSent, combined, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Backed by messageReceived, which OnValueReceived raises for each accepted packet.
    /// </summary>
    public event EventHandler<Packet> HeaderReceived
    {
        add
        {
            EventHandler<Packet> previous;
            EventHandler<Packet> current = this.messageReceived;
            do
            {
                previous = current;
                EventHandler<Packet> combined = (EventHandler<Packet>)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<Packet>>(ref this.messageReceived, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler<Packet> previous;
            EventHandler<Packet> current = this.messageReceived;
            do
            {
                previous = current;
                EventHandler<Packet> combined = (EventHandler<Packet>)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<Packet>>(ref this.messageReceived, combined, previous);
            }
            while (current != previous);
        }
    }

    public event EventHandler<byte[]> DataReceived
    {
        add
        {
            EventHandler<byte[]> previous;
            EventHandler<byte[]> current = this.dataReceived;
            do
            {
                previous = current;
                EventHandler<byte[]> combined = (EventHandler<byte[]>)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<byte[]>>(ref this.dataReceived, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler<byte[]> previous;
            EventHandler<byte[]> current = this.dataReceived;
            do
            {
                previous = current;
                EventHandler<byte[]> combined = (EventHandler<byte[]>)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler<byte[]>>(ref this.dataReceived, combined, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Backed by dataSent, which WriteBlock raises after each send.
    /// </summary>
    public event EventHandler Closed
    {
        add
        {
            EventHandler previous;
            EventHandler current = this.dataSent;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dataSent, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            EventHandler previous;
            EventHandler current = this.dataSent;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.dataSent, combined, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Does not change IsOpen; only Reset2 does.
    /// </summary>
    public bool Open(string name)
    {
        return true;
    }

    public ProtocolChannel(EcuProvider provider)
    {
        this.router = new ChannelRouter(provider);
    }

    /// <summary>
    /// Clears BaudRate and PortNumber only; IsOpen and any active subscriptions stay as they are.
    /// </summary>
    public void Close()
    {
        this.BaudRate = 0;
        this.PortNumber = 0;
    }

    /// <summary>
    /// Marks the channel open, which EnsureOpen requires; calling it twice without Start in between
    /// throws.
    /// </summary>
    public void Reset2()
    {
        if (this.IsOpen)
        {
            throw new InvalidOperationException(StringTable.GetString(25049));
        }
        this.IsOpen = true;
    }

    /// <summary>
    /// Marks the channel closed and throws if it is not open. Active subscriptions stay attached.
    /// </summary>
    public void Start()
    {
        if (!this.IsOpen)
        {
            throw new InvalidOperationException(StringTable.GetString(24618));
        }
        this.IsOpen = false;
    }

    public void Stop()
    {
    }

    public void Flush()
    {
    }

    public bool CheckLink()
    {
        return true;
    }

    /// <summary>
    /// Tears down each active receive mode in turn: packets via ClearBuffer, bytes via Identify,
    /// values via Erase. The checks matter because each of those methods throws when its mode is
    /// off.
    /// </summary>
    public void Pause()
    {
        this.EnsureOpen();
        this.Lock();
        if (this.IsBusy)
        {
            this.ClearBuffer();
        }
        if (this.IsConnected)
        {
            this.Identify();
        }
        if (this.IsReady)
        {
            this.Erase();
        }
    }

    public string ReadVersion()
    {
        this.EnsureOpen();
        return null;
    }

    public string ReadSerial()
    {
        this.EnsureOpen();
        return null;
    }

    public string ReadVin()
    {
        this.EnsureOpen();
        return null;
    }

    public string ReadCalibrationId()
    {
        this.EnsureOpen();
        return null;
    }

    public void SetWriteOption(WriteOption option)
    {
        throw new NotSupportedException();
    }

    private int selectedBank;
    /// <summary>
    /// Starts the packet mode and creates a fresh packetQueue before subscribing, so
    /// OnSignalReceived never finds it null. If the byte mode is on, the bank must equal the
    /// channel given to IsSupported: after IsSupported(3), SelectBank(5) throws and SelectBank(3)
    /// succeeds. A second call while busy throws rather than subscribing twice.
    /// </summary>
    public bool SelectBank(int bank)
    {
        this.EnsureOpen();
        if (this.IsBusy)
        {
            throw new InvalidOperationException(StringTable.GetString(24685));
        }
        if (this.IsConnected && bank != this.connectedChannel)
        {
            throw new InvalidOperationException(StringTable.GetString(24742));
        }
        this.selectedBank = bank;
        this.packetQueue = new ConcurrentQueue<PacketHeader>();
        this.router.SignalReceived += this.OnSignalReceived;
        this.IsBusy = true;
        return true;
    }

    /// <summary>
    /// Unsubscribes before nulling the queue, so the handler is detached before the queue it writes
    /// to goes away.
    /// </summary>
    public void ClearBuffer()
    {
        this.EnsureOpen();
        if (!this.IsBusy)
        {
            throw new InvalidOperationException(StringTable.GetString(26488));
        }
        this.router.SignalReceived -= this.OnSignalReceived;
        this.packetQueue = null;
        this.IsBusy = false;
    }

    private int connectedChannel;
    /// <summary>
    /// Forwards every header to the router in order, raises Opened once and returns the array
    /// length as the count sent; an empty array still raises the event and returns 0.
    /// </summary>
    public int SendMessages(PacketHeader[] messages)
    {
        foreach (PacketHeader value in messages)
        {
            this.router.RaiseSignal(value);
        }
        EventHandler eventHandler = this.messagesSent;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
        return messages.Length;
    }

    /// <summary>
    /// Same as SendMessages, without returning a count.
    /// </summary>
    public void QueueMessages(PacketHeader[] messages)
    {
        foreach (PacketHeader value in messages)
        {
            this.router.RaiseSignal(value);
        }
        EventHandler eventHandler = this.messagesSent;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
    }

    public bool WaitForAck(int waitTime)
    {
        return true;
    }

    /// <summary>
    /// Drains packetQueue first and waits only when it is empty. A signal means new data, so the
    /// loop tries again; a timeout of RetryCount milliseconds with nothing queued returns false
    /// with the default header. Relies on the queue created by SelectBank.
    /// </summary>
    public bool TryReceive(out PacketHeader message)
    {
        while (true)
        {
            if (this.packetQueue.TryDequeue(out message))
            {
                return true;
            }
            bool signaled = this.packetSignal.WaitOne(this.RetryCount);
            if (signaled)
            {
                continue;
            }
            break;
        }
        message = default(PacketHeader);
        return false;
    }

    /// <summary>
    /// Discards every queued packet without waiting; the queue and the subscription stay in place.
    /// </summary>
    public void Abort()
    {
        PacketHeader result;
        while (this.packetQueue.TryDequeue(out result))
        {
        }
    }

    public bool ConfigureTiming(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool ConfigureChecksum(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool ConfigureEncryption(bool enabled, uint first, uint second)
    {
        return true;
    }

    public bool ConfigureRetry(bool enabled, uint first, uint second)
    {
        return true;
    }

    public void Lock()
    {
    }

    public void Unlock()
    {
    }

    /// <summary>
    /// Starts the byte mode on the given channel. The queue is created before subscribing to
    /// BytesReceived, and a second call while connected throws. Returns true whenever it does not
    /// throw.
    /// </summary>
    public bool IsSupported(int channel)
    {
        this.EnsureOpen();
        if (this.IsConnected)
        {
            throw new InvalidOperationException(StringTable.GetString(26557));
        }
        this.connectedChannel = channel;
        this.dataQueue = new ConcurrentQueue<byte[]>();
        this.router.BytesReceived += this.OnBytesReceived;
        this.IsConnected = true;
        return true;
    }

    /// <summary>
    /// Reverses IsSupported, unsubscribing before dropping the queue.
    /// </summary>
    public void Identify()
    {
        this.EnsureOpen();
        if (!this.IsConnected)
        {
            throw new InvalidOperationException(StringTable.GetString(26606));
        }
        this.router.BytesReceived -= this.OnBytesReceived;
        this.dataQueue = null;
        this.IsConnected = false;
    }

    /// <summary>
    /// Changes which range WriteBlock targets and which incoming payloads OnBytesReceived keeps. It
    /// takes the router lock so the handler sees either the old value or the new one whole.
    /// </summary>
    public void SetPayloadKind(AddressRange2 range)
    {
        this.EnsureOpen();
        Object obj = this.router;
        lock (obj)
        {
            this.currentRange = range;
        }
    }

    public void SetBaudRate(int rate)
    {
    }

    /// <summary>
    /// Sends to the current range and raises Closed; needs the byte mode from IsSupported. Returns
    /// true whenever it does not throw.
    /// </summary>
    public bool WriteBlock(byte[] data)
    {
        this.EnsureOpen();
        if (!this.IsConnected)
        {
            throw new InvalidOperationException(StringTable.GetString(26212));
        }
        this.router.SendBytes(this.currentRange, data);
        EventHandler eventHandler = this.dataSent;
        if (eventHandler != null)
        {
            eventHandler(this, null);
        }
        return true;
    }

    public int ComputeChecksum(int length)
    {
        return 0;
    }

    public void Snapshot()
    {
        throw new NotSupportedException();
    }

    public void Snapshot(ScanStage stage)
    {
        throw new NotSupportedException();
    }

    public void LoadBlock(byte[] data)
    {
        throw new NotSupportedException();
    }

    public void Commit()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the next queued payload, waiting up to Timeout milliseconds each time the queue is
    /// empty, and returns null on timeout. OnBytesReceived keeps only payloads whose state equals
    /// currentRange, so a reply for another range is never returned here.
    /// </summary>
    public byte[] ReadBlock()
    {
        this.EnsureOpen();
        if (!this.IsConnected)
        {
            throw new InvalidOperationException(StringTable.GetString(26274));
        }
        while (true)
        {
            byte[] result;
            if (this.dataQueue.TryDequeue(out result))
            {
                return result;
            }
            bool flag = this.dataSignal.WaitOne(this.Timeout);
            if (!flag)
            {
                break;
            }
        }
        return null;
    }

    private int currentStep;
    /// <summary>
    /// Starts the value mode: queue first, then the subscription, then IsReady, which
    /// ExchangeFrame, ApplyState and TryGetState check.
    /// </summary>
    public bool RequestStep(int step, TransferStep transfer)
    {
        this.EnsureOpen();
        if (this.IsReady)
        {
            throw new InvalidOperationException(StringTable.GetString(26309));
        }
        this.currentStep = step;
        this.messageQueue = new ConcurrentQueue<Packet>();
        this.router.ValueReceived += this.OnValueReceived;
        this.IsReady = true;
        return true;
    }

    /// <summary>
    /// Reverses RequestStep in the same teardown order as ClearBuffer.
    /// </summary>
    public void Erase()
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException(StringTable.GetString(25927));
        }
        this.router.ValueReceived -= this.OnValueReceived;
        this.messageQueue = null;
        this.IsReady = false;
    }

    /// <summary>
    /// Passes the request bytes straight to the router and returns its result; the response bytes
    /// come from the router and do not go through messageQueue.
    /// </summary>
    public bool ExchangeFrame(int first, int second, ChannelKind kind, byte requestHigh, byte requestLow, out byte responseHigh, out byte responseLow)
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException(StringTable.GetString(26015));
        }
        return this.router.TryDispatchPacket(first, second, kind, requestHigh, requestLow, out responseHigh, out responseLow);
    }

    public bool ValidateRange(int start, int length)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sets currentOptions from the header before sending it, so OnValueReceived already filters on
    /// the new options when a reply arrives. Sending first could let a quick reply be compared with
    /// the old options and dropped.
    /// </summary>
    public bool ApplyState(Packet header)
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException(StringTable.GetString(26037));
        }
        Object obj = this.router;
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
        this.router.SendRequest(header);
        return true;
    }

    /// <summary>
    /// Works like ReadBlock for the value mode: drains messageQueue, waits up to Timeout for each
    /// empty check, and returns false with header at its default on timeout.
    /// </summary>
    public bool TryGetState(out Packet header)
    {
        this.EnsureOpen();
        if (!this.IsReady)
        {
            throw new InvalidOperationException(StringTable.GetString(26107));
        }
        while (true)
        {
            if (this.messageQueue.TryDequeue(out header))
            {
                return true;
            }
            bool flag = this.messageSignal.WaitOne(this.Timeout);
            if (!flag)
            {
                break;
            }
        }
        return false;
    }

    /// <summary>
    /// Suspend and Resume both only run Pause.
    /// </summary>
    public void Suspend()
    {
        this.EnsureOpen();
        this.Pause();
    }

    public void Resume()
    {
        this.EnsureOpen();
        this.Pause();
    }

    public bool IsAlive()
    {
        this.EnsureOpen();
        return true;
    }

    public bool HasErrors()
    {
        this.EnsureOpen();
        return false;
    }

    public void Restart()
    {
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Stores the sequence for the next run. It must be non-empty and must not start with a byte
    /// array, because RunSequence needs a range or options item first to know how to send data. For
    /// example, [range, bytes, bytes] is accepted and [bytes, range] throws ArgumentException.
    /// Later items are not checked here; RunSequence rejects unknown types when it reaches them.
    /// </summary>
    public void ApplyConfig(ByteArrayCollection config)
    {
        this.EnsureOpen();
        if (this.isRunning)
        {
            throw new InvalidOperationException(StringTable.GetString(25637));
        }
        if (config.Items.Count == 0)
        {
            throw new ArgumentException(StringTable.GetString(25805), StringTable.GetString(27409));
        }
        if (config.Items[0] is byte[])
        {
            throw new ArgumentException(StringTable.GetString(27399), StringTable.GetString(27409));
        }
        this.sequence = config;
    }

    /// <summary>
    /// Starts a run of the stored sequence. A fresh frameQueue and a reset finishedEvent prepare
    /// for it, and isRunning is set before Task.Run so an immediate second call throws. With
    /// continuous false one pass runs; with true, passes repeat until Dump.
    /// </summary>
    public void SetDebug(bool continuous)
    {
        this.EnsureOpen();
        if (this.isRunning)
        {
            throw new InvalidOperationException(StringTable.GetString(27470));
        }
        this.frameQueue = new ConcurrentQueue<FrameData>();
        this.finishedEvent.Reset();
        this.loopContinuously = continuous;
        this.stopRequested = false;
        this.isRunning = true;
        TaskExtensions.Forget(Task.Run(new Action(this.RunSequence)));
    }

    /// <summary>
    /// Asks the run to stop and blocks until the finally block in RunSequence sets finishedEvent.
    /// The flag is checked only between items, so the exchange for the current item finishes first.
    /// </summary>
    public void Dump()
    {
        this.EnsureOpen();
        this.stopRequested = true;
        this.finishedEvent.WaitOne();
    }

    /// <summary>
    /// Returns queued frames first and waits only when the queue is empty, for either a new frame
    /// (index 0) or the end of the run (index 1). Because finishedEvent stays set, once the run has
    /// ended and all frames are taken, every further call throws at once with lastStatus cast to
    /// int appended to the message.
    /// </summary>
    public FrameData GetReadStatus()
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
            if (signaled != 1)
            {
                continue;
            }
            break;
        }
        throw new Exception(StringTable.GetString(27167) + (int)this.lastStatus);
    }

    /// <summary>
    /// Walks sequence.Items in order, treating range and options items as mode switches and byte
    /// arrays as requests, and collects one validated reply per request. At the end of each pass it
    /// posts a FrameData with the elapsed milliseconds and the replies, then either starts again at
    /// item 0 or stops.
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
                if (obj is AddressRange2)
                {
                    this.sequenceRange = (AddressRange2)obj;
                    this.currentKind = ProtocolChannel.MessageKind.Command;
                }
                else if (obj is AccessOptions)
                {
                    this.sequenceOptions = (AccessOptions)obj;
                    this.currentKind = ProtocolChannel.MessageKind.Query;
                }
                else
                {
                    if (!(obj is byte[]))
                    {
                        throw new Exception(StringTable.GetString(27290));
                    }
                    item = (byte[])obj;
                    ProtocolChannel.MessageKind kind = this.currentKind;
                    // Byte mode: select the range, send, then wait for the matching reply. This
                    // path needs IsSupported to have been called.
                    if (kind == ProtocolChannel.MessageKind.Command)
                    {
                        this.SetPayloadKind(this.sequenceRange);
                        this.WriteBlock(item);
                        item = this.ReadBlock();
                        this.ValidateResponse(item);
                        list.Add(item);
                    }
                    else if (kind == ProtocolChannel.MessageKind.Query)
                    {
                        // Options mode: the request carries the option fields plus this payload,
                        // and the reply is read through the value mode started by RequestStep.
                        Packet value = new Packet
                        {
                            Version = this.sequenceOptions.Version,
                            Flags = this.sequenceOptions.Flags,
                            Kind = this.sequenceOptions.Kind,
                            IsCompressed = this.sequenceOptions.IsCompressed,
                            Payload = item
                        };
                        this.ApplyState(value);
                        Packet value2;
                        this.TryGetState(out value2);
                        // The reply payload is checked the same way as in byte mode.
                        this.ValidateResponse(value2.Payload);
                        list.Add(value2.Payload);
                    }
                    else
                    {
                        throw new Exception(StringTable.GetString(27225));
                    }
                }
                index++;
                TimeSpan timeSpan;
                if (index >= this.sequence.Items.Count)
                {
                    // Measured from the start of the run, not of the pass, so in a continuous run
                    // each frame's time is cumulative: passes of 40 ms each give 40, 80, 120. The
                    // uint cast drops any fraction of a millisecond.
                    timeSpan = DateTime.Now - now;
                    this.frameQueue.Enqueue(new FrameData((uint)timeSpan.TotalMilliseconds, list.ToArray()));
                    this.frameSignal.Set();
                    // Resets for the next pass; ToArray above made a new array, so clearing the
                    // list does not affect the posted frame.
                    index = 0;
                    list.Clear();
                    if (!this.loopContinuously)
                    {
                        this.stopRequested = true;
                    }
                }
            }
            // Reached only when stopRequested ends the loop, either from Dump or after a single
            // pass.
            this.lastStatus = StatusLevel.Low;
            EventHandler<StatusLevel> eventHandler = this.statusChanged;
            if (eventHandler != null)
            {
                eventHandler(this, this.lastStatus);
            }
        }
        catch (ProtocolChannel.NullPayloadException)
        {
            // A null reply ends the run with High.
            this.lastStatus = StatusLevel.High;
            EventHandler<StatusLevel> eventHandler2 = this.statusChanged;
            if (eventHandler2 != null)
            {
                eventHandler2(this, this.lastStatus);
            }
        }
        catch (ProtocolChannel.ReservedMarkerException)
        {
            // A reply starting with 127 ends the run with Critical.
            this.lastStatus = StatusLevel.Critical;
            EventHandler<StatusLevel> eventHandler3 = this.statusChanged;
            if (eventHandler3 != null)
            {
                eventHandler3(this, this.lastStatus);
            }
        }
        finally
        {
            // Runs on every exit, so Dump and GetReadStatus are released even when an exception
            // not caught above ends the run; in that case lastStatus keeps its earlier value.
            this.isRunning = false;
            this.finishedEvent.Set();
        }
    }

    /// <summary>
    /// Sorts a reply into three failures: null throws NullPayloadException, empty throws a plain
    /// Exception that RunSequence does not catch, and a first byte of 127 throws
    /// ReservedMarkerException. Any other reply passes.
    /// </summary>
    private void ValidateResponse(byte[] response)
    {
        if (response == null)
        {
            throw new ProtocolChannel.NullPayloadException();
        }
        if (response.Length == 0)
        {
            throw new Exception(StringTable.GetString(26908));
        }
        if (response[0] == 127)
        {
            throw new ProtocolChannel.ReservedMarkerException();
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

    public void Pump()
    {
    }

    public void Sync()
    {
    }

    public int GetRevision()
    {
        throw new NotSupportedException();
    }

    public void SetRevision(int revision)
    {
        throw new NotSupportedException();
    }

    public bool TryLookup(string key, out byte kind, out uint value)
    {
        throw new NotSupportedException();
    }

    public void StoreEntry(string key, byte kind, uint value)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throws unless Reset2 has opened the channel.
    /// </summary>
    private void EnsureOpen()
    {
        if (!this.IsOpen)
        {
            throw new InvalidOperationException(StringTable.GetString(26882));
        }
    }

    /// <summary>
    /// Runs for every router signal while the packet mode is on, with no filter, unlike the other
    /// two handlers. Enqueue comes before Set so that a released reader finds the item.
    /// </summary>
    private void OnSignalReceived(object sender, PacketHeader packet)
    {
        this.packetQueue.Enqueue(packet);
        this.packetSignal.Set();
        EventHandler<PacketHeader> eventHandler = this.packetReceived;
        if (eventHandler != null)
        {
            eventHandler(this, packet);
        }
    }

    /// <summary>
    /// Copies currentRange under the router lock and compares it outside the lock, so a concurrent
    /// SetPayloadKind cannot change the filter during the check. Payloads whose state differs are
    /// dropped without an event.
    /// </summary>
    private void OnBytesReceived(object sender, EncodedPayload payload)
    {
        AddressRange2 range;
        Object obj = this.router;
        lock (obj)
        {
            range = this.currentRange;
        }
        if (payload.State.Equals(range))
        {
            this.dataQueue.Enqueue(payload.Data);
            this.dataSignal.Set();
            EventHandler<byte[]> eventHandler = this.dataReceived;
            if (eventHandler != null)
            {
                eventHandler(this, payload.Data);
            }
        }
    }

    /// <summary>
    /// Same pattern against currentOptions: only pairs whose Left equals the options from the last
    /// ApplyState are queued, and the Right packet is what TryGetState and HeaderReceived receive.
    /// </summary>
    private void OnValueReceived(object sender, StatePair pair)
    {
        AccessOptions options;
        Object obj = this.router;
        lock (obj)
        {
            options = this.currentOptions;
        }
        if (pair.Left.Equals(options))
        {
            this.messageQueue.Enqueue(pair.Right);
            this.messageSignal.Set();
            EventHandler<Packet> eventHandler = this.messageReceived;
            if (eventHandler != null)
            {
                eventHandler(this, pair.Right);
            }
        }
    }

    /// <summary>
    /// Command is the default value, so currentKind starts as Command; the first-item rule in
    /// ApplyConfig means no byte array is sent before a range or options item has set the kind.
    /// </summary>
    private enum MessageKind
    {
        Command,
        Query
    }

    /// <summary>
    /// Private marker that lets RunSequence map a null reply from ValidateResponse to the High
    /// status.
    /// </summary>
    private class NullPayloadException : Exception
    {
    }

    /// <summary>
    /// Private marker that lets RunSequence map a reply starting with 127 to the Critical status.
    /// </summary>
    private class ReservedMarkerException : Exception
    {
    }
}
