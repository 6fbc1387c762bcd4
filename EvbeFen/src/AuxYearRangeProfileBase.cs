internal abstract class AuxYearRangeProfileBase : EcuProfileBase2
{
	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;

	public override string Alias => StringTable.GetString(56959);

	public override bool SupportsReadout => false;

	public override StyleSettings Detection => detection;

	private readonly StyleSettings detection = new StyleSettings();
}
