using System;

/// <summary>
/// The map switch of the ECM: polls its map table through the ROM patcher (Height maps offered,
/// Width the active one) and queues the selection of another map (twin of ItemEditor).
/// </summary>
internal class MapSwitchHandler : QueuedWorker
{
    private RomPatcher patcher;
    private Dimensions state;
    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    public event EventHandler<Dimensions> StateChanged;

    public MapSwitchHandler(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.Ecm;
        session = CreateHandler(definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(definition, session);
        patcher = new RomPatcher(definition, session);
        state = patcher.ReadMapTable();
        StateChanged?.Invoke(this, state);
        StartWorker();
    }

    protected override void OnLeft()
    {
        StopWorker();
        patcher = null;
        ExecuteFinally(definition, session);
        base.OnLeft();
    }

    public Dimensions GetState()
    {
        return state;
    }

    public void SetLevel(int level)
    {
        if (!IsActive)
            throw new InvalidOperationException();
        Enqueue(() =>
        {
            patcher.WriteMapIndex(level);
            state.Width = level;
        }, nameof(SetLevel));
    }

    protected override void OnRun()
    {
        Dimensions current = patcher.ReadMapTable();
        if (current.Equals(state) && IsActive2)
            return;
        state = current;
        Dispatcher.Post(() => StateChanged?.Invoke(this, current));
    }
}
