using System;

/// <summary>
/// Flash profile with a 1 MiB read limit (0x100000 = 1,048,576 bytes) and a read length of 155.
/// </summary>
class EcmFlashProfileA : EcmSecureMaskedBase
{
    public override string DisplayName
        => StringTable.GetString(53900);
    public override int MaxReadSize
        => 0x100000;
    public override Type DataType => typeof(FlashBlockA);

    public override int ReadLength => 155;
}
