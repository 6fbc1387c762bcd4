/// <summary>
/// Six single-bit byte flags; bits 4 and 5, values 16 and 32, have no member.
/// </summary>
internal enum PinFlags : byte
{
    Pin1 = 1 << 0,
    Pin2 = 1 << 1,
    Pin3 = 1 << 2,
    Pin4 = 1 << 3,
    Pin7 = 1 << 6,
    Pin8 = 1 << 7,
}
