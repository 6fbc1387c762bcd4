/// <summary>
/// Names eight single-bit uint masks in bits 0 to 7; the upper 24 bits are unnamed.
/// </summary>
internal enum SignalMask : uint
{
    Bit0 = 1u << 0,
    Bit1 = 1u << 1,
    Bit2 = 1u << 2,
    Bit3 = 1u << 3,
    Bit4 = 1u << 4,
    Bit5 = 1u << 5,
    Bit6 = 1u << 6,
    Bit7 = 1u << 7,
}
