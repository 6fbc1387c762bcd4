/// <summary>
/// The auxiliary ECU profiles FlowStep03 and FlowStep04 add and that the code does not hold, one
/// family in one file: on EcuProfileBase3 like their siblings AuxEcuProfileA..E, each states only
/// that it is an auxiliary module.
/// </summary>
internal class AuxEcuProfile2 : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;
}

internal class AuxAltEcuProfile : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;
}

internal class AuxThirdEcuProfile : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;
}

internal class AuxFourthEcuProfile : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Aux;
}
