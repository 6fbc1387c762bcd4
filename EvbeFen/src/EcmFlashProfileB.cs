using System;

/// <summary>
/// Matches EcmFlashProfileA except that it uses the FlashBlockB data type.
/// </summary>
class EcmFlashProfileB : EcmSecureMaskedBase
{
    public override string DisplayName
        => StringTable.GetString(53923);
    public override int MaxReadSize
        => 0x100000;
    public override Type DataType => typeof(FlashBlockB);

    public override int ReadLength
        => 155;
}
