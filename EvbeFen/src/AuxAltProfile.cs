internal class AuxAltProfile : AuxYearRangeProfileBase
{
	public override string DisplayName => StringTable.GetString(56824);

	public override string Description => StringTable.GetString(56320);

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 1860u,
			End = 1892u
		};
	}
}
