/// <summary>
/// Holds two fixed integer codes, 100 and 101, as constants.
/// </summary>
internal class RequestCodes
{
    public const int ResultFirst = 100;
    public const int ResultSecond = 101;
    public RequestCodes() { }
}
