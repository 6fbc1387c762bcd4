using System;

/// <summary>
/// The valet mode of the ECM: polls its flags through the ROM patcher (IsVisible is valet mode on)
/// and queues switching it on or off (twin of SessionHost).
/// </summary>
internal class ValetModeHandler : QueuedWorker
{
    private RomPatcher patcher;
    private FlagPair flags;
    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    public event EventHandler<FlagPair> PageLoaded;

    public ValetModeHandler(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.Ecm;
        session = CreateHandler(definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(definition, session);
        patcher = new RomPatcher(definition, session);
        flags = patcher.ReadValetFlags();
        PageLoaded?.Invoke(this, flags);
        StartWorker();
    }

    protected override void OnLeft()
    {
        StopWorker();
        patcher = null;
        ExecuteFinally(definition, session);
        base.OnLeft();
    }

    public FlagPair GetCurrentFlags()
    {
        return flags;
    }

    public void EnableCache()
    {
        SetValetMode(true);
    }

    public void DisableCache()
    {
        SetValetMode(false);
    }

    private void SetValetMode(bool on)
    {
        if (!IsActive)
            throw new InvalidOperationException();
        Enqueue(() => patcher.WriteValetMode(on), nameof(SetValetMode));
    }

    protected override void OnRun()
    {
        FlagPair current = patcher.ReadValetFlags();
        if (flags != null && current.IsSet == flags.IsSet && current.IsVisible == flags.IsVisible && IsActive2)
            return;
        flags = current;
        Dispatcher.Post(() => PageLoaded?.Invoke(this, current));
    }
}
