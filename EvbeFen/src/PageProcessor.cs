/*
 * Keeps a cached copy of a float array read through a RomPatcher and raises SamplesChanged when it
 * changes. On entry it probes, builds the patcher, reads and publishes the array, then starts the
 * worker. On leaving it stops the worker before clearing the patcher. SetSample queues writes, and
 * OnRun rereads the array on each run.
 */
using System;
using System.Linq;

internal class PageProcessor: QueuedWorker
{
    private RomPatcher patcher;
    private float[] samples;

    private readonly ProtocolSession session;
    private readonly EcuDefinition definition;

    private ProtocolSession Session => this.session;
    private EcuDefinition Definition => this.definition;

    public event EventHandler<float[]> SamplesChanged;

    public PageProcessor(IEcuConnection connection, EcuProfile profile)
        : base(connection, profile)
    {
        this.definition = profile.Ecm;
        this.session = CreateHandler(this.Definition);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        // The probe runs before the patcher is built, and the patcher must exist before the first
        // read.
        this.ExecuteProbe(this.Definition, this.Session);
        this.patcher = new RomPatcher(this.Definition, this.Session);
        this.samples = this.patcher.ReadFloatArray();
        this.SamplesChanged?.Invoke(this, this.samples);
        this.StartWorker();
    }

    protected override void OnLeft()
    {
        // Stopped before clearing the patcher, because OnRun and queued writes dereference it.
        this.StopWorker();
        this.patcher = null;
        this.ExecuteFinally(this.Definition, this.Session);
        base.OnLeft();
    }

    public float[] GetSamples() => this.samples;

    public void SetSample(int index, float value)
    {
        if (!this.IsActive)
            throw new InvalidOperationException();
        else if (index >= this.samples.Length)
            throw new ArgumentOutOfRangeException(nameof(index));
        else
        {
            this.Enqueue(
                () =>
                {
                    this.patcher.WriteFloatValue(index, value);
                    // The cache is set only after the write returns, so a throwing write leaves it
                    // unchanged.
                    this.samples[index] = value;
                },
                nameof(SetSample)
            );
        }
    }

    protected override void OnRun()
    {
        float[] values = this.patcher.ReadFloatArray();

        // Compares element by element, so [1,2] against [1,3] counts as changed.
        if (!this.samples.SequenceEqual(values) || this.IsActive2)
        {
            this.samples = values;
            Dispatcher.Post(() => RaiseSamplesChanged());
        }
    }

    private void RaiseSamplesChanged()
    {
        // The local copy makes the null check and the call use the same delegate.
        var eventHandler = this.SamplesChanged;
        if (eventHandler == null)
            return;

        eventHandler(this, this.samples);
    }
}
