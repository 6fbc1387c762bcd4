/// <summary>
/// Orders levels from Off 0 to Full 3, with Invalid at -1 below Off.
/// </summary>
internal enum DiagLevel : int
{
    Invalid = -1,
    Off = 0,
    Basic = 1,
    Extended = 2,
    Full = 3,
}
