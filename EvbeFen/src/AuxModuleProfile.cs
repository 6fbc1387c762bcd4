internal class AuxModuleProfile : EcuProfileBase2
{
	public override string DisplayName => StringTable.GetString(55682);

	public override string Description => StringTable.GetString(55759);

	public override EvbeFen.EcuType EcuKind => EvbeFen.EcuType.Aux;

	public override string Alias => StringTable.GetString(55365);

	public override bool SupportsReadout => false;

	public override int GetBlockSize(ReadContext context)
	{
		return 10400;
	}

	public override AccessOptions GetBlockOptions(ReadContext context)
	{
		return new AccessOptions
		{
			Channel = ChannelKind.Serial,
			SourceAddress = 252,
			TargetAddress = 89,
			UseFastInit = false
		};
	}

	public override bool IsEnabled => false;

	public override ProtocolType Mode => ProtocolType.Auxiliary;

	public override StyleSettings Detection => detection;

	private readonly StyleSettings detection = new StyleSettings();
}
