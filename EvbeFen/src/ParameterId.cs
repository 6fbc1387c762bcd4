/// <summary>
/// Numbers parameters 1 to 27, then 32, 33 and 37 to 39, leaving 0, 28 to 31 and 34 to 36 unnamed;
/// ParamUnknown sits near the top of the uint range.
/// </summary>
internal enum ParameterId : uint
{
    Param01 = 1u,
    Param02 = 2u,
    Param03 = 3u,
    Param04 = 4u,
    Param05 = 5u,
    Param06 = 6u,
    Param07 = 7u,
    Param08 = 8u,
    Param09 = 9u,
    Param10 = 10u,
    Param11 = 11u,
    Param12 = 12u,
    Param13 = 13u,
    Param14 = 14u,
    Param15 = 15u,
    Param16 = 16u,
    Param17 = 17u,
    Param18 = 18u,
    Param19 = 19u,
    Param20 = 20u,
    Param21 = 21u,
    Param22 = 22u,
    Param23 = 23u,
    Param24 = 24u,
    Param25 = 25u,
    Param26 = 26u,
    Param27 = 27u,
    Param32 = 32u,
    Param33 = 33u,
    Param37 = 37u,
    Param38 = 38u,
    Param39 = 39u,
    ParamUnknown = 4294967041u,
}
