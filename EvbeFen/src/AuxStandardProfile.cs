internal class AuxStandardProfile : AuxYearRangeProfileBase
{
	public override string DisplayName => StringTable.GetString(56788);

	public override string Description => StringTable.GetString(56773);

	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 1808u,
			End = 1840u
		};
	}
}
