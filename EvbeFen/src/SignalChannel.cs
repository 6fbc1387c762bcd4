using System;

/// <summary>
/// The launch control of the ECM: polls its table through the ROM patcher and queues the trigger
/// point and max input writes (twin of ChartSeries).
/// </summary>
internal class SignalChannel : QueuedWorker
{
    private RomPatcher patcher;
    private DataBlock frame;
    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    public event EventHandler<DataBlock> FrameReady;

    public SignalChannel(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.Ecm;
        session = CreateHandler(definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(definition, session);
        patcher = new RomPatcher(definition, session);
        frame = patcher.ReadLaunchTable();
        FrameReady?.Invoke(this, frame);
        StartWorker();
    }

    protected override void OnLeft()
    {
        StopWorker();
        patcher = null;
        ExecuteFinally(definition, session);
        base.OnLeft();
    }

    public DataBlock GetFrame()
    {
        return frame;
    }

    public int ClampInt(int value, int minimum, int maximum)
    {
        return Math.Min(Math.Max(value, minimum), maximum);
    }

    public decimal ClampDecimal(decimal value, decimal minimum, decimal maximum)
    {
        return Math.Min(Math.Max(value, minimum), maximum);
    }

    public void SetIndex(int rank)
    {
        if (!IsActive)
            throw new InvalidOperationException();
        Enqueue(() =>
        {
            patcher.WriteLaunchRank(rank);
            frame.Rank = rank;
        }, nameof(SetIndex));
    }

    public void SetSample(decimal value, int position)
    {
        if (!IsActive)
            throw new InvalidOperationException();
        Enqueue(() =>
        {
            patcher.WriteLaunchValue(value, position);
            frame.Values[position] = value;
        }, nameof(SetSample) + position);
    }

    protected override void OnRun()
    {
        DataBlock current = patcher.ReadLaunchTable();
        frame = current;
        Dispatcher.Post(() => FrameReady?.Invoke(this, current));
    }
}
