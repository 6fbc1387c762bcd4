using System;

/// <summary>
/// The live tuning session the slider screens take as the current session (registered by the
/// settings manager; the twin of generation B's SignalChannel): it reads the ECM's calibration
/// table through the ROM value reader, polls it and queues the writes. The reader's commands are
/// not in the code, so reading and writing the table are not supported.
/// </summary>
internal class PriceSession : BackgroundDispatcher
{
    readonly EcuInfo2 ecu;
    readonly ProtocolHandler2 handler;
    RomPatchReader reader;
    CalibrationData snapshot;

    public event EventHandler<CalibrationData> CalibrationChanged;

    // The name the value sliders' screen (TuningPage) listens by.
    public event EventHandler<CalibrationData> DataChanged
    {
        add => CalibrationChanged += value;
        remove => CalibrationChanged -= value;
    }

    public PriceSession(IEcuSession vehicleInterface, EcuProvider provider) : base(vehicleInterface, provider)
    {
        ecu = provider.EcmEntry;
        handler = CreateRequest(ecu);
    }

    protected override void OnStart()
    {
        base.OnStart();
        OpenConnection(ecu, handler);
        reader = new RomPatchReader(ecu, handler);
        snapshot = reader.ReadCalibration();
        CalibrationChanged?.Invoke(this, snapshot);
        Start2();
    }

    protected override void OnStop()
    {
        Stop2();
        base.OnStop();
        CloseConnection(ecu, handler);
        reader = null;
    }

    public CalibrationData GetSnapshot() => snapshot;

    public void UpdateIndex(int index)
    {
        if (!IsActive)
            throw new InvalidOperationException("Device isn't connected");
        EnqueueUnique(() =>
        {
            reader.WriteCalibrationIndex(index);
            snapshot.Major = index;
        }, nameof(UpdateIndex));
    }

    /// <summary>
    /// Queues the write of one of the table's values (a max input of the extended table).
    /// </summary>
    public void UpdatePrice(decimal value, int index)
    {
        if (!IsActive)
            throw new InvalidOperationException("Device isn't connected");
        EnqueueUnique(() =>
        {
            reader.WriteCalibrationValue(value, index);
            snapshot.Samples[index] = value;
        }, nameof(UpdatePrice) + index);
    }

    protected override void OnBeforeRun()
    {
        CalibrationData current = reader.ReadCalibration();
        snapshot = current;
        AppHost.RunOnMainThread(() => CalibrationChanged?.Invoke(this, current));
    }

    /// <summary>
    /// Puts the bounds in order (lower first).
    /// </summary>
    public static void NormalizeBounds(ref int min, ref int max)
    {
        if (min > max)
        {
            (min, max) = (max, min);
        }
    }

    public static int ClampIndex(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    public static decimal ClampPrice(decimal value, decimal min, decimal max) => Math.Min(Math.Max(value, min), max);
}

/// <summary>
/// The ECM's calibration table (PriceSession): the set point (Major) with its bounds (Minor to
/// Revision), the active stage (Index, a bit of Mode; -1 is every stage) and the values with their
/// lower and upper bounds (Samples, Offsets, Gains); the twin of DataBlock.
/// </summary>
internal class CalibrationData
{
    public int Major { get; set; }
    public int Minor { get; set; }
    public int Revision { get; set; }
    public uint Mode { get; set; }
    public int Index { get; set; } = -1;
    // The extended table's values with their lower (Offsets) and upper (Gains) bounds.
    public decimal[] Samples { get; set; } = new decimal[0];
    public decimal[] Offsets { get; set; } = new decimal[0];
    public decimal[] Gains { get; set; } = new decimal[0];
}
