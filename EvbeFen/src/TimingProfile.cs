using System;

/// <summary>
/// One sample of every logged param: current (FirstTable), minimum (SecondTable) and maximum
/// (ThirdTable) readings, taken Interval after the start of logging.
/// </summary>
public class TimingProfile
{
    public TimingProfile(TimeSpan interval, Reading[] firstTable, Reading[] secondTable, Reading[] thirdTable)
    {
        Interval = interval;
        FirstTable = firstTable;
        SecondTable = secondTable;
        ThirdTable = thirdTable;
    }

    public TimeSpan Interval { get; }
    public Reading[] FirstTable { get; }
    public Reading[] SecondTable { get; }
    public Reading[] ThirdTable { get; }
}
