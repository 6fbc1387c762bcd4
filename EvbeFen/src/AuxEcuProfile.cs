/*
 * Describes one auxiliary module by fixed values: Aux type, no seed key, no flash, Report access
 * and 10400 baud, with its settings objects built once per instance.
 */
using System;
using EvbeFen;
using EvbeFen.XmlFiles;

internal class AuxEcuProfile : AuxDefinitionBase
{
    /// <summary>
    /// Every ConnectionSettings read returns this same object, so a change made through it is seen
    /// by all later readers.
    /// </summary>
    private readonly AccessOptions connectionSettings = new AccessOptions
    {
        Kind = TransferMode.None,
        Flags = 0xFC,
        Version = 0x59,
        IsFinal = false
    };

    public override string DisplayName => ResourceText.GetString(45849);

    public override string ShortName => ResourceText.GetString(45837);

    public override EcuType EcuType => EcuType.Aux;

    public override string FamilyName => ResourceText.GetString(45289);

    public override bool RequiresSeedKey => false;

    public override int BaudRate => 10400;

    public override AccessOptions ConnectionSettings => connectionSettings;

    public override bool SupportsFlash => false;

    private readonly FrameConfig segmentMap = new FrameConfig();

    public override RequestKind AccessMode => RequestKind.Report;

    public override FrameConfig SegmentMap => segmentMap;
}
