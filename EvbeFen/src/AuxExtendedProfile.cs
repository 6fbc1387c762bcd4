internal class AuxExtendedProfile : AuxYearRangeProfileBase
{
	public override string DisplayName => StringTable.GetString(56384);

	public override string Description => StringTable.GetString(56433);

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 1870u,
			End = 1902u
		};
	}
}
