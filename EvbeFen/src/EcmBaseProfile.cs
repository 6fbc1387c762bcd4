using System;

internal abstract class EcmBaseProfile : EcmCommonBase
{
	public override AddressRange2 GetYearRange(ReadContext context)
	{
		return new AddressRange2
		{
			StartExclusive = false,
			EndExclusive = false,
			Start = 2016u,
			End = 2024u
		};
	}

	public override bool SupportsDownload => true;

	public override ProfileCategory ChecksumMethod => ProfileCategory.Obd;

	public override bool SupportsUpload => true;

	public override ProtocolType ProtocolKind => ProtocolType.Standard;

	public override Type ModuleType => typeof(PrimaryStringTable);

	public override string MapValue(string value)
	{
		int num;
		if (value != ErrorMessages.Message768)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		if (num == 0)
		{
			return ErrorMessages.Message16900;
		}
		return value;
	}
}
