/// <summary>
/// The auxiliary segment definitions ViewCommandGroup adds and that the code does not hold, one
/// family in one file: auxiliary modules on EcuInfo2; their segments are not in the code.
/// </summary>
internal class AuxSegmentDefinition1 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}

internal class AuxSegmentDefinition2 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}

internal class AuxSegmentDefinition3 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}

internal class AuxSegmentDefinition4 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}

internal class AuxSegmentDefinition5 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}

internal class AuxSegmentDefinition6 : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Aux;
}
