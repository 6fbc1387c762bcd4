/*
 * Another ObdEcmBase variant with control access. It differs from EcmVariantA in its names, its
 * Stage3 checksum scheme and the XML resource its log parameters come from.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class EcmVariantC: ObdEcmBase
{
	public override string DisplayName => ResourceText.GetString(34568);
	public override string ShortName => ResourceText.GetString(34045);
	public override Stage ChecksumScheme => Stage.Stage3;
	public override RequestKind AccessMode => RequestKind.Control;


	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34016)).ToLogParams(EcuType, calibrationId);
	}

}
