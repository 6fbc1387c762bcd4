using System;

/// <summary>
/// The module's poll mode alone (the fuel pump settings): the status reporter's secondary state,
/// read and written by the same commands.
/// </summary>
internal class ValueMonitor : StatusReporter
{
    public event EventHandler<PollMode> ValueChanged;

    public ValueMonitor(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        StatusChanged += (sender, status) => ValueChanged?.Invoke(this, status.SecondaryState);
    }

    public PollMode GetValue()
    {
        return GetStatus().SecondaryState;
    }

    public void SetValue(PollMode value)
    {
        SetSecondaryState(value);
    }
}
