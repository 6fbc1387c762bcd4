/*
 * Keeps a cached calibration table for the ECM definition in step with the device. Entering reads
 * the table, raises SnapshotChanged and starts the worker. Each OnRun re-reads the table and posts
 * a change notification through Dispatcher when it differs. SetValue checks a 1-based index and
 * queues a write that goes through the patcher and then updates the cached segment.
 */
using System;

internal class ChartSeries : QueuedWorker
{
    private RomPatcher patcher;
    private KeyBlock snapshot;
    private decimal[] values;
    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    private ProtocolSession Session
    {
        get
        {
            return session;
        }
    }

    private EcuDefinition Definition
    {
        get
        {
            return definition;
        }
    }

    public event EventHandler<KeyBlock> SnapshotChanged;

    public ChartSeries(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        definition = profile.Ecm;
        session = CreateHandler(Definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(Definition, Session);
        patcher = new RomPatcher(Definition, Session);
        snapshot = patcher.ReadCalibrationTable();
        // values is only read for its length, which bounds the 1-based index in SetValue.
        values = new decimal[snapshot.Segments.Length];
        SnapshotChanged?.Invoke(this, snapshot);
        StartWorker();
    }

    protected override void OnLeft()
    {
        // The worker is stopped before patcher is cleared, because queued ApplyValue and OnRun
        // both dereference patcher.
        StopWorker();
        patcher = null;
        ExecuteFinally(Definition, Session);
        base.OnLeft();
    }

    public KeyBlock GetSnapshot()
    {
        return snapshot;
    }

    public void SetValue(decimal value, int index)
    {
        ValueUpdate update = new ValueUpdate();
        update.owner = this;
        update.value = value;
        update.index = index;
        if (!IsActive)
        {
            throw new InvalidOperationException(ResourceText.GetString(24748));
        }
        // Index is 1-based: with 8 segments, 8 passes and maps to slot 7, while 9 throws.
        if (update.index > values.Length)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(24721));
        }
        update.targetIndex = update.index - 1;
        Enqueue(new Action(update.ApplyValue), ResourceText.GetString(24724));
    }

    protected override void OnRun()
    {
        ChangeNotifier notifier = new ChangeNotifier();
        notifier.owner = this;
        notifier.snapshot = patcher.ReadCalibrationTable();
        // An unchanged table is skipped only while IsActive2 holds; otherwise the re-read table is
        // stored and announced even when it is equal.
        if (notifier.snapshot.Equals(snapshot) && IsActive2)
        {
            return;
        }
        snapshot = notifier.snapshot;
        // The handler runs later through Dispatcher, carrying the snapshot captured in this run.
        Dispatcher.Post(new Action(notifier.RaiseChanged));
    }

    private sealed class ValueUpdate
    {
        public ChartSeries owner;
        public decimal value;
        public int index;
        public int targetIndex;

        internal void ApplyValue()
        {
            // The patcher receives the 1-based index, while the cached segment is addressed by
            // targetIndex.
            owner.patcher.WriteScaledValue(value, index);
            owner.snapshot.Segments[targetIndex].Value = value;
        }
    }

    private sealed class ChangeNotifier
    {
        public ChartSeries owner;
        public KeyBlock snapshot;

        internal void RaiseChanged()
        {
            owner.SnapshotChanged?.Invoke(owner, snapshot);
        }
    }
}
