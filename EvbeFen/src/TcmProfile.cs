using System;

internal class TcmProfile : EcuProfileBase2
{
	public override string DisplayName => StringTable.GetString(57179);

	public override string Description => StringTable.GetString(57168);

	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Tcm;

	public override string Alias => StringTable.GetString(57157);

	public override bool SupportsReadout => false;

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 2017u,
			End = 2025u
		};
	}

	public override Type AltModuleType => typeof(TwoPhaseBetaProcedure);

	public override Type ModuleType => typeof(IndexedMap);
}
