/// <summary>
/// What a module is being accessed for; profiles pick addresses and options by it.
/// </summary>
internal enum ReadContext : int
{
    Default = 0,
    Standard = 1,
    Initial = 2,
    Diagnostic = 3,
    Logging = 4,
    ObdReadiness = 5,
    Kline = 6,
}
