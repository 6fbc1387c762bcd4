using System;
using EvbeFen.Logging;

/// <summary>
/// Flash profile with a 2 MiB limit (0x200000 = 2,097,152 bytes). Its read length of 225 is larger
/// than the 155 of the three-byte-mask profiles.
/// </summary>
class EcmFlashProfileC : EcmSecureMaskedBaseTwo
{
    public override string DisplayName
        => StringTable.GetString(54419);
    public override string Description
        => StringTable.GetString(56125);

    public override LogParam[] BuildLogParams(string calibrationId) =>
        EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(55893))
            .ToLogParams(EcuKind, calibrationId);

    public override int MaxReadSize
        => 0x200000;
    public override Type DataType => typeof(FirmwareWriter);

    public override int ReadLength => 225;
}
