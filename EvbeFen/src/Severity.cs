/// <summary>
/// Byte-sized levels from Info 0 to Error 2, with Info as the default.
/// </summary>
internal enum Severity : byte
{
    Info = 0x00,
    Warning = 0x01,
    Error = 0x02,
}
