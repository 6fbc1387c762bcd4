/// <summary>
/// Five delays from 155 to 375, declared out of order; ShortDelay, 175, lies between Minimum and
/// Medium.
/// </summary>
internal static class TimingConstants
{
    public const int MinimumDelay = 155;
    public const int MediumDelay = 225;
    public const int LongDelay = 300;
    public const int ExtendedDelay = 375;
    public const int ShortDelay = 175;
}
