using System;

internal abstract class SsmSeedBase : EcmCommonBase
{
	public override AccessOptions GetBlockOptions(ReadContext context)
	{
		AccessOptions options;
		if (context == ReadContext.Kline)
		{
			options = new AccessOptions
			{
				Channel = ChannelKind.Kline,
				UseFastInit = true,
				TargetAddress = 16,
				SourceAddress = 240
			};
		}
		else
		{
			options = new AccessOptions
			{
				Channel = ChannelKind.Ethernet,
				TargetAddress = 51,
				SourceAddress = 241
			};
		}
		return options;
	}

	public override PayloadReplayer RequestId => requestId;

	public override PayloadReplayer ResponseConfig => responseConfig;

	public override bool SupportsDownload => true;

	public override ProfileCategory ChecksumMethod => ProfileCategory.Ssm;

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
			return ErrorMessages.Message257;
		}
		return value;
	}

	private readonly PayloadReplayer requestId = new ResetOperation();

	private readonly PayloadReplayer responseConfig = new StatusCheckOperation();
}
