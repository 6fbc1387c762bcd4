/// <summary>
/// How a module's trouble codes are cleared (the other generation's RequestKind). The names
/// profiles use stand for the clear method of their twin definitions.
/// </summary>
internal enum ProtocolType : int
{
    Standard = 0,
    GroupClear = 1,
    Restricted = 2,
    DrabetixGtrTpms = 3,
    KLine = 4,
    RepeatedClear = 5,
    Extended = GroupClear,
    Unrestricted = GroupClear,
    Drabetix = Restricted,
    Auxiliary = KLine,
}
