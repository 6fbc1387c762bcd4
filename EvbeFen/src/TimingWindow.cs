/// <summary>
/// Five int settings in a mutable struct; every field of default(TimingWindow) is zero.
/// </summary>
internal struct TimingWindow
{
    public int Start;
    public int Stop;
    public int Step;
    public int Timeout;
    public int Retry;
}
