/*
 * Tracks an ECU enable state: it is read when the channel starts and again before each run, and
 * written through a queued job. OnStart reads the state, raises StateChanged on the starting
 * thread, then calls Start2. OnStop calls Stop2 before the base stop. SetState changes the cached
 * value only after WriteState returns, so GetState reports the last value read or written.
 */
using System;

internal class ModeModel : SyncChannel
{
    private EnableState _state;

    public event EventHandler<EnableState> StateChanged;

    public ModeModel(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
        _state = ReadState();
        // Raised on the thread running OnStart, not marshalled to the main thread like
        // OnBeforeRun.
        StateChanged?.Invoke(this, _state);
        Start2();
    }

    protected override void OnStop()
    {
        Stop2();
        base.OnStop();
    }

    public EnableState GetState()
    {
        return _state;
    }

    public void SetState(EnableState state)
    {
        EnqueueUnique(() =>
        {
            WriteState(state);
            _state = state;
        }, StringTable.GetString(36960));
    }

    protected override void ResetPending()
    {
        Errors.SetValue16(192);
    }

    private EnableState ReadState()
    {
        ushort identifier = 4872;
        // The two-byte identifier is sent big-endian, so 4872 (0x1308) becomes the bytes 0x13,
        // 0x08 after the byte 34.
        Request request = new Request((byte)34, EndianBitConverter.GetBytes(identifier, EvbeFen.Endian.Big));
        FaultCode fault = TrySend(request, out Response response);
        if (fault != FaultCode.None)
        {
            throw ProtocolHandler2.ToException(fault);
        }
        // A reply shorter than three bytes has no flags byte at index 2, so it is rejected instead
        // of indexed out of range.
        if (response.Data.Length < 3)
        {
            throw new Exception(StringTable.GetString(36998));
        }
        byte flags = response.Data[2];
        // Only this one flag decides the result; other bits of the byte are ignored.
        if (EndianBitConverter.IsBitSet(flags, 3))
        {
            return EnableState.Enabled;
        }
        return EnableState.Disabled;
    }

    private void WriteState(EnableState state)
    {
        // The last byte is the enum's numeric value.
        byte[] payload = new byte[] { 45, 128, (byte)state };
        SendWithRetry(payload);
    }

    protected override void OnBeforeRun()
    {
        EnableState newState = ReadState();
        // Listeners are notified even when the value is unchanged, as long as IsActive2 is false.
        if (newState != _state || !IsActive2)
        {
            _state = newState;
            AppHost.RunOnMainThread(() => StateChanged?.Invoke(this, newState));
        }
    }

    // The names the mode screen (ModeSelectFragment) uses.
    public event EventHandler<EnableState> ModeChanged { add => StateChanged += value; remove => StateChanged -= value; }
    public event EventHandler<string> ErrorOccurred { add => MessageReceived += value; remove => MessageReceived -= value; }
    public EnableState GetMode() => GetState();
    public void SetMode(EnableState state) => SetState(state);
}
