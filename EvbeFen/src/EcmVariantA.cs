/*
 * Variant of ObdEcmBase that selects the Stage7 checksum scheme and control access. It loads log
 * parameters from its own XML resource and passes the calibration id through to the conversion.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class EcmVariantA: ObdEcmBase
{
	public override string DisplayName => ResourceText.GetString(34697);
	public override string ShortName => ResourceText.GetString(34683);
	public override Stage ChecksumScheme => Stage.Stage7;
	public override RequestKind AccessMode => RequestKind.Control;


	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34671)).ToLogParams(EcuType, calibrationId);
	}

}
