/// <summary>
/// The auxiliary module profiles the vehicles add (AddEntry) and that the code does not hold, one
/// family in one file. Each is an auxiliary module on AuxBase, like its siblings AuxProfileA..I, and
/// states only that (EcuKind Aux); what a real module of that kind answers to is not in the code.
/// </summary>
internal class AuxProfileBasic : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileChecked : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileCompact : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileExtended : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileFlagged : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileLabeled : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileMasked : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileShort : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileSimple : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileStandard : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxProfileTimed : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}

internal class AuxLayoutProfile : AuxBase
{
    public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;
}
