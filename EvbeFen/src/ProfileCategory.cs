/// <summary>
/// How a module's trouble codes are read (the other generation's Stage). The names profiles use
/// stand for the read method of their twin definitions.
/// </summary>
internal enum ProfileCategory : int
{
    StreamedMode3 = 0,
    StreamedMode7 = 1,
    Mode3 = 2,
    Mode7 = 3,
    ByGroup = 4,
    ByStatus = 5,
    ByStatusAndGroup = 6,
    Default = 7,
    DrabetixGtrTpms = 8,
    TwoGroups = 9,
    Extended = 10,
    Ssm = StreamedMode7,
    DrabetixKline = Mode3,
    Primary = Mode7,
    Standard = Mode7,
    Engine = Mode7,
    Obd = Mode7,
    Alternate = Mode7,
    Chassis = ByGroup,
    DrabetixCan = ByStatus,
    General = Default,
    DrabetixEcm = Default,
    Auxiliary = TwoGroups,
}
