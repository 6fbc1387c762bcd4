using System;
using System.Collections.Generic;

/// <summary>
/// The feature sessions SettingsManager registers whose screens read and write a table of the ECM:
/// the twins of generation B's PageViewModel (on/off switch), SignalChannel and the other
/// QueuedWorker sessions, over BackgroundDispatcher like ItemEditor: the state is read on start and
/// polled, writes are queued. They read and write through the ROM value reader, whose commands are
/// not in the code, so starting one is not supported.
/// </summary>
internal abstract class FeatureSession<T> : BackgroundDispatcher
{
    readonly EcuInfo2 ecu;
    readonly ProtocolHandler2 handler;
    T state;

    protected FeatureSession(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
        ecu = provider.EcmEntry;
        handler = CreateRequest(ecu);
    }

    protected RomPatchReader Reader { get; private set; }

    protected T State => state;

    protected abstract T Read();

    protected abstract void Raise(T value);

    protected override void OnStart()
    {
        base.OnStart();
        OpenConnection(ecu, handler);
        Reader = new RomPatchReader(ecu, handler);
        state = Read();
        Raise(state);
        Start2();
    }

    protected override void OnStop()
    {
        Stop2();
        base.OnStop();
        CloseConnection(ecu, handler);
        Reader = null;
    }

    protected override void OnBeforeRun()
    {
        T current = Read();
        state = current;
        AppHost.RunOnMainThread(() => Raise(current));
    }

    protected void Write(Action<T> write, string key)
    {
        if (!IsActive)
            throw new InvalidOperationException("Device isn't connected");
        EnqueueUnique(() => write(state), key);
    }
}

/// <summary>The ABS on/off switch (ToggleScreen).</summary>
internal class AbsStateSwitch : FeatureSession<bool>
{
    public event EventHandler<bool> StateChanged3;

    public AbsStateSwitch(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected override bool Read() => Reader.ReadSwitchState();

    protected override void Raise(bool value) => StateChanged3?.Invoke(this, value);

    public bool GetCurrentState() => State;

    public void RequestState(bool enabled) => Write(_ => Reader.WriteSwitchState(enabled), nameof(RequestState));
}

/// <summary>The custom input channels' values (DealerListScreen).</summary>
internal class SampleProcessor : FeatureSession<float[]>
{
    public event EventHandler<float[]> SamplesChanged;

    public event EventHandler<bool> ConnectionChanged { add => StateChanged += value; remove => StateChanged -= value; }

    public event EventHandler<string> ErrorOccurred { add => MessageReceived += value; remove => MessageReceived -= value; }

    public SampleProcessor(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected override float[] Read() => Reader.ReadChannelValues();

    protected override void Raise(float[] value) => SamplesChanged?.Invoke(this, value);

    public float[] GetSamples() => State;

    public void SetSample(int index, float value) => Write(samples =>
    {
        Reader.WriteChannelValue(index, value);
        samples[index] = value;
    }, nameof(SetSample) + index);
}

/// <summary>The live table values of a feature's page (ItemListFragment).</summary>
internal class SensorValues : FeatureSession<IReadOnlyDictionary<int, float>>
{
    FeatureDescriptor feature;
    uint page;

    public event EventHandler<IReadOnlyDictionary<int, float>> ValuesChanged2;

    public SensorValues(IEcuSession session, EcuProvider provider) : base(session, provider)
    {
    }

    protected override IReadOnlyDictionary<int, float> Read() => Reader.ReadTableValues(feature, page);

    protected override void Raise(IReadOnlyDictionary<int, float> value) => ValuesChanged2?.Invoke(this, value);

    /// <summary>
    /// Chooses the feature and page whose values are read.
    /// </summary>
    public void SetFilter(FeatureDescriptor descriptor, uint position)
    {
        feature = descriptor;
        page = position;
    }

    public IReadOnlyDictionary<int, float> GetValues() => State;

    public void SetValue(int ordinal, float value) => Write(_ => Reader.WriteTableValue(ordinal, value), nameof(SetValue) + ordinal);
}
