using System;
using EvbeFen;

internal class SsmEcmAltProfile : EcuInfo2
{
	public override string DisplayName => StringTable.GetString(50923);

	public override string Description => StringTable.GetString(50440);

	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Ecm;

	public override string Alias => StringTable.GetString(50672);

	public override bool SupportsReadout => true;

	public override CalibrationIdType CalibrationIdKind => CalibrationIdType.SSM;

	public override string[] Aliases => aliases;

	public override int GetBlockSize(ReadContext context)
	{
		return 4800;
	}

	public override AccessOptions GetBlockOptions(ReadContext context)
	{
		return new AccessOptions
		{
			Channel = ChannelKind.Kline,
			UseFastInit = true,
			TargetAddress = 16,
			SourceAddress = 240
		};
	}

	public override bool SupportsDownload => false;

	public override bool SupportsUpload => false;

	public override Type ModuleType => typeof(PrimaryStringTable);

	public override EvbeFen.Logging.LogParam[] GetLogParams(string variant)
	{
		return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(50251)).ToLogParams(EcuKind, variant);
	}

	public override string[] Tags => tags;

	private readonly string[] aliases = new string[1] { StringTable.GetString(50332) };

	private readonly string[] tags = new string[1] { StringTable.GetString(50315) };
}
