/// <summary>
/// Shared defaults for auxiliary units (the other generation's AuxDefinitionBase): trouble codes
/// read by two groups and cleared by group, frames with the extended flag.
/// </summary>
internal abstract class EcuProfileBase2 : EcuInfo2
{
    private readonly StyleSettings detection = new StyleSettings { IsVisible = true };

    public override bool IsEnabled => true;
    public override ProfileCategory Category => ProfileCategory.Auxiliary;
    public override bool SupportsUpload => true;
    public override ProtocolType Mode => ProtocolType.Extended;
    public override StyleSettings Detection => detection;
}
