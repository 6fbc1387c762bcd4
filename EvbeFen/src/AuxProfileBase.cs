/*
 * Shared base for auxiliary profiles that fixes the Aux type, no seed key and one segment map per
 * instance; subclasses add names and limits.
 */
using EvbeFen;
using EvbeFen.XmlFiles;

internal abstract class AuxProfileBase : AuxDefinitionBase
{
    public override EcuType EcuType => EcuType.Aux;

    public override string FamilyName => ResourceText.GetString(45109);

    public override bool RequiresSeedKey => false;

    private readonly FrameConfig segmentMap = new FrameConfig();
    public override FrameConfig SegmentMap => segmentMap;
}
