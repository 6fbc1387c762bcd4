using System;
using System.Linq;

/// <summary>
/// Generation B's malfunction indicator handler (MalfunctionIndicatorsActivity, ItemDetailActivity):
/// the last flags read per indicator, the lines shown for them, and their updates. The commands that
/// read and clear a module's indicator flags are not in the code, so nothing is read and clearing
/// is not supported.
/// </summary>
internal class MalfunctionIndicatorMonitor : QueuedWorker
{
    public event EventHandler<TaggedAddress[]> IndicatorsUpdated;

    public MalfunctionIndicatorMonitor(IEcuConnection connection, EcuProfile profile)
        : base(connection, profile)
    {
    }

    public static string GetDisplayName(Severity indicator) => indicator.ToString();

    /// <summary>
    /// Only the Info indicator carries no fault to clear.
    /// </summary>
    public static bool IsStatusOnly(Severity indicator) => indicator == Severity.Info;

    /// <summary>
    /// One line per flag set in the indicator's byte, naming the bit.
    /// </summary>
    public static string[] GetResultLines(TaggedAddress indicator)
    {
        return Enumerable.Range(0, 8).Where(bit => (indicator.Index & (1 << bit)) != 0).Select(bit => bit.ToString()).ToArray();
    }

    /// <summary>
    /// The flags read for the indicator: none, as no reading is made.
    /// </summary>
    public TaggedAddress GetIndicator(Severity indicator) => new TaggedAddress(indicator, 0);

    public void ClearIndicator(Severity indicator)
    {
        throw new NotSupportedException("Clearing a malfunction indicator is not supported: its command is not in the code");
    }
}
