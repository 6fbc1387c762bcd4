/*
 * Keeps a cached pair of log level and output state, read from the device over the base
 * SyncChannel session, and lets callers change either value. OnStart reads the pair, raises
 * StatusChanged on the calling thread, then calls Start2. The setters queue a device write through
 * EnqueueUnique, and the cached field is updated only once that write returns. OnBeforeRun reads
 * the pair again and raises StatusChanged on the main thread when the pair changed or IsActive2 is
 * false. The members at the end expose the same operations under other names.
 */
using System;
using System.Threading;
using EvbeFen;

internal class OptionsModel : SyncChannel {
    private KeyPair status;
    private EventHandler<KeyPair> statusChanged;
    /// <summary>
    /// Add and remove retry until CompareExchange finds the field unchanged since it was read, so a
    /// subscriber changed by another thread at the same moment is not lost.
    /// </summary>
    public event EventHandler<KeyPair> StatusChanged {
        add {
            EventHandler<KeyPair> current = statusChanged;
            EventHandler<KeyPair> original;
            do {
                original = current;
                EventHandler<KeyPair> combined = (EventHandler<KeyPair>)Delegate.Combine(original, value);
                current = Interlocked.CompareExchange(ref statusChanged, combined, original);
            } while ((object)current != (object)original);
        }
        remove {
            EventHandler<KeyPair> current = statusChanged;
            EventHandler<KeyPair> original;
            do {
                original = current;
                EventHandler<KeyPair> reduced = (EventHandler<KeyPair>)Delegate.Remove(original, value);
                current = Interlocked.CompareExchange(ref statusChanged, reduced, original);
            } while ((object)current != (object)original);
        }
    }
    public OptionsModel(IEcuSession session, EcuProvider provider) : base(session, provider) {
        // no-op
    }
    protected override void OnStart() {
        base.OnStart();
        status = ReadStatus();
        // Copying the delegate to a local first means an unsubscribe between the null check and
        // Invoke cannot cause a null call.
        EventHandler<KeyPair> handler = statusChanged;
        if (handler != null)
            handler.Invoke(this, status);
        Start2();
    }
    protected override void OnStop() {
        Stop2();
        base.OnStop();
    }
    public KeyPair GetStatus() {
        return status;
    }
    public void SetMode(LogLevel mode) {
        var context = new ModeContext();
        context.Owner = this;
        context.Mode = mode;
        // The lambda runs later from the queue, so the status field changes only after WriteMode
        // returns.
        EnqueueUnique(() => {
            WriteMode(context.Mode);
            status.Key = context.Mode;
        }, StringTable.GetString(37101));
    }
    public void SetOutputState(EnableState state) {
        var context = new OutputContext();
        context.Owner = this;
        context.State = state;
        EnqueueUnique(() => {
            WriteOutputState(context.State);
            status.Value = context.State;
        }, StringTable.GetString(38874));
    }
    protected override void ResetPending() {
        Message message = default(Message);
        RangeFrameValidator validator = new RangeFrameValidator(5, 0);
        message = new Message(Session, Errors);
        validator.Validate(message);
    }
    private KeyPair ReadStatus() {
        FaultCode fault;
        Response response;
        // The ushort 4878 is 0x130E, so the request payload is the two bytes 0x13 then 0x0E.
        fault = TrySend(new Request(34, EndianBitConverter.GetBytes((ushort)4878, EvbeFen.Endian.Big)), out response);
        if (fault != FaultCode.Success) throw ProtocolHandler2.ToException(fault);
        // Byte index 2 holds the flags, so at least three bytes are required.
        if (response.Data.Length < 3) throw new Exception(StringTable.GetString(38421));
        byte flags = response.Data[2];
        KeyPair result = default(KeyPair);
        // The lowest set bit among bits 0 to 2 decides the level. For example, flags 0x06 has bit
        // 1 set and gives Warning, and flags 0x00 gives Debug.
        if (EndianBitConverter.IsBitSet(flags, 0))
            result.Key = LogLevel.Error;
        else if (EndianBitConverter.IsBitSet(flags, 1))
            result.Key = LogLevel.Warning;
        else if (EndianBitConverter.IsBitSet(flags, 2))
            result.Key = LogLevel.Info;
        else result.Key = LogLevel.Debug;
        // Bit 3 is read independently of the level bits.
        if (EndianBitConverter.IsBitSet(flags, 3))
            result.Value = EnableState.Enabled;
        else result.Value = EnableState.Disabled;
        return result;
    }
    private void WriteMode(LogLevel mode) {
        byte[] command = { 40, 32, (byte)mode };
        SendWithRetry(command);
    }
    private void WriteOutputState(EnableState state) {
        byte[] command = { 45, 128, (byte)state };
        SendWithRetry(command);
    }
    protected override void OnBeforeRun() {
        var update = new StatusUpdate();
        update.Owner = this;
        update.Status = ReadStatus();
        // When IsActive2 is false, the event fires even if the pair is unchanged.
        if (!update.Status.Equals(status) || !IsActive2) {
            status = update.Status;
            AppHost.RunOnMainThread(() => {
                // The handler is read when the main-thread callback runs, not when it is queued.
                EventHandler<KeyPair> handler = update.Owner.statusChanged;
                if (handler == null) return;
                handler.Invoke(update.Owner, update.Status);
            });
        }
    }
    /// <summary>
    /// These holder classes carry the values captured by the queued lambdas.
    /// </summary>
    private sealed class ModeContext {
        public OptionsModel Owner;
        public LogLevel Mode;
    }
    private sealed class OutputContext {
        public OptionsModel Owner;
        public EnableState State;
    }
    private sealed class StatusUpdate {
        public OptionsModel Owner;
        public KeyPair Status;
    }

    // The names the log level and output screen (OptionsFragment) uses.
    public event EventHandler<KeyPair> OptionsChanged { add => StatusChanged += value; remove => StatusChanged -= value; }
    /// <summary>
    /// Subscriptions are forwarded to MessageReceived, which comes from the base class.
    /// </summary>
    public event EventHandler<string> ErrorOccurred { add => MessageReceived += value; remove => MessageReceived -= value; }
    public KeyPair GetOptions() => GetStatus();
    public void SetLogLevel(LogLevel mode) => SetMode(mode);
    public void SetEnableState(EnableState state) => SetOutputState(state);
}
