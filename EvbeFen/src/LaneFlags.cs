/// <summary>
/// Eight single-bit byte flags fill bits 0 to 7; without [Flags], ToString prints combined values
/// as numbers.
/// </summary>
internal enum LaneFlags : byte
{
    Lane1 = 1 << 0,
    Lane2 = 1 << 1,
    Lane3 = 1 << 2,
    Lane4 = 1 << 3,
    Lane5 = 1 << 4,
    Lane6 = 1 << 5,
    Lane7 = 1 << 6,
    Lane8 = 1 << 7,
}
