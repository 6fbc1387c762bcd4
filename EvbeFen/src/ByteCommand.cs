/// <summary>
/// Gives four byte-sized command codes with the consecutive values 0x21 through 0x24.
/// </summary>
internal enum ByteCommand : byte
{
    Command1 = 0x21,
    Command2 = 0x22,
    Command3 = 0x23,
    Command4 = 0x24,
}
