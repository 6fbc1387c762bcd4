using System;

/// <summary>
/// One sample of every logged param: current (Primary), minimum (Secondary) and maximum (Tertiary)
/// values, taken Interval after the start of logging.
/// </summary>
public class ChannelConfig
{
    public ChannelConfig(TimeSpan interval, Measurement[] primary, Measurement[] secondary, Measurement[] tertiary)
    {
        Interval = interval;
        Primary = primary;
        Secondary = secondary;
        Tertiary = tertiary;
    }

    public TimeSpan Interval { get; }
    public Measurement[] Primary { get; }
    public Measurement[] Secondary { get; }
    public Measurement[] Tertiary { get; }
}
