using System;
using EvbeFen;

internal class DrabetixEcmProfile : EcuInfo2
{
	public override string DisplayName => StringTable.GetString(56309);

	public override string Description => StringTable.GetString(55827);

	public override EcuType EcuKind => EcuType.Ecm;

	public override string Alias => StringTable.GetString(55811);

	public override bool SupportsReadout => true;

	public override CalibrationIdType CalibrationIdKind => CalibrationIdType.DrabetixPartNumber;

	public override bool SupportsCalibrationId => true;

	public override VinType VinKind => VinType.Drabetix;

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

	public override PayloadReplayer RequestId => new PayloadReplayer(new byte[1] { 129 });

	public override bool ChecksumEnabled => true;

	public override ConfigNode ChecksumConfig => checksumConfig;

	public override byte[] CommandBytesOne => commandBytesOne;

	public override byte[] CommandBytesTwo => commandBytesTwo;

	public override byte[] CommandBytesThree => commandBytesThree;

	public override byte[] CommandBytesFour => commandBytesFour;

	public override bool SupportsDownload => true;

	public override ProfileCategory ChecksumMethod => ProfileCategory.DrabetixEcm;

	public override bool SupportsUpload => true;

	public override ProtocolType ProtocolKind => ProtocolType.Drabetix;

	public override Type ModuleType => typeof(ShortMap);

	public override StyleSettings SeedKeyConfig => seedKeyConfig;

	public override ProtocolSettings SecurityConfig => securityConfig;

	public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
	{
		return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(55915)).ToLogParams(EcuKind, variant);
	}

	public override int MaxReadSize => 1048576;

	private readonly ConfigNode checksumConfig = new ConfigNode
	{
		Info = new PayloadReplayer(new byte[1] { 192 }),
		Left = 1,
		Top = 1,
		Right = 1,
		Bottom = 1
	};

	private readonly byte[] commandBytesOne = new byte[2] { 33, 63 };

	private readonly byte[] commandBytesTwo = new byte[2] { 33, 62 };

	private readonly byte[] commandBytesThree = new byte[2] { 33, 65 };

	private readonly byte[] commandBytesFour = new byte[2] { 33, 112 };

	private readonly StyleSettings seedKeyConfig = new StyleSettings
	{
		PrimaryBrush = new PayloadReplayer(new byte[1] { 192 })
	};

	private readonly ProtocolSettings securityConfig = new ProtocolSettings
	{
		Validator = new FrameValidator(new byte[1] { 192 })
	};
}
