using System;
using EvbeFen;
using EvbeFen.Logging;

internal class SsmEcmProfile : EcuInfo2
{
	public override string DisplayName => StringTable.GetString(49872);

	public override string Description => StringTable.GetString(49544);

	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Ecm;

	public override string Alias => StringTable.GetString(49569);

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

	public override LogParam[] GetLogParams(string variant)
	{
		return EvbeFen.XmlFiles.XmlLogParamsFile.Load(StringTable.GetString(49221)).ToLogParams(EcuKind, variant);
	}

	public override string[] Tags => tags;

	private readonly string[] aliases = new string[1] { StringTable.GetString(51101) };

	private readonly string[] tags = new string[1] { StringTable.GetString(51073) };
}
