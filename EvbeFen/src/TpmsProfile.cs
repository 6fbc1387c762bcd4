using System;

internal class TpmsProfile : EcuProfileBase2
{
	public override string DisplayName => StringTable.GetString(57236);

	public override string Description => StringTable.GetString(57308);

	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Tpms;

	public override string Alias => StringTable.GetString(57292);

	public override bool SupportsReadout => false;

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 1880u,
			End = 1912u
		};
	}

	public override string[] Aliases => aliases;

	public override ProfileCategory Category => ProfileCategory.DrabetixGtrTpms;

	public override ProtocolType Mode => ProtocolType.DrabetixGtrTpms;

	public override Type ModuleType => typeof(TailMap);

	private readonly string[] aliases = new string[1] { StringTable.GetString(56878) };
}
