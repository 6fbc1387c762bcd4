/// <summary>
/// The ABS module profiles the vehicles add and that the code does not hold, one family in one
/// file. AbsEcuProfile and AbsEcuProfile3 are on EcuProfileBase3 like their sibling AbsEcuProfile2,
/// AbsProfile and AbsEndianAltProfile on EcuInfo2 like AbsProfileC; each states only that it is an
/// ABS module.
/// </summary>
internal class AbsEcuProfile : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Abs;
}

internal class AbsEcuProfile3 : EcuProfileBase3
{
    public override EvbeFen.EcuType EcuType => EvbeFen.EcuType.Abs;
}

internal class AbsProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Abs;
}

internal class AbsEndianAltProfile : EcuInfo2
{
    public override EvbeFen.EcuType Family => EvbeFen.EcuType.Abs;
}
