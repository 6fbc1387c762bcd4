/// <summary>
/// Names five request kinds, 0 to 4; Read is zero and the default.
/// </summary>
internal enum RequestKind : int
{
    Read = 0,
    Write = 1,
    Control = 2,
    Routine = 3,
    Report = 4,
}
