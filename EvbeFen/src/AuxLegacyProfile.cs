internal class AuxLegacyProfile : AuxYearRangeProfileBase
{
	public override string DisplayName => StringTable.GetString(49989);

	public override string Description => StringTable.GetString(50093);

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 1884u,
			End = 1916u
		};
	}
}
