/*
 * Write-access OBD ECM on ObdEcmBaseTwo using Stage6 checksums and a one-byte key transform. Its
 * log parameters depend on the calibration id: three prefixes stored as resources select one XML
 * file, and any other id falls back to a second file.
 */
using System;
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class ObdEcmSignedA: ObdEcmBaseTwo
{
	public override string DisplayName => ResourceText.GetString(33987);
	public override string ShortName => ResourceText.GetString(33972);
	public override bool SupportsFlash => true;
	public override Stage ChecksumScheme => Stage.Stage6;
	public override bool SupportsDataRead => true;
	public override RequestKind AccessMode => RequestKind.Write;
	public override string DefaultLabel => ResourceText.GetString(33944);
	public override TransformOptions KeyProvider => keyProvider;


	/// <summary>
	/// Prefixes are compared with invariant culture, so the result does not depend on the current
	/// locale. The checks run in order and stop at the first match. A null calibrationId throws
	/// from StartsWith before any file is loaded.
	/// </summary>
	public override LogParam[] LoadLogParams(string calibrationId)
	{
		if (calibrationId.StartsWith(ResourceText.GetString(33924), StringComparison.InvariantCulture) || calibrationId.StartsWith(ResourceText.GetString(33912), StringComparison.InvariantCulture) || calibrationId.StartsWith(ResourceText.GetString(33916), StringComparison.InvariantCulture))
		{
			return XmlLogParamsFile.Load(ResourceText.GetString(33904)).ToLogParams(EcuType, calibrationId);
		}
		return XmlLogParamsFile.Load(ResourceText.GetString(33885)).ToLogParams(EcuType, calibrationId);
	}
	/// <summary>
	/// Built with byte 129, the same value EcmSignedVariantB uses, and shared by every KeyProvider
	/// read.
	/// </summary>
	private readonly TransformOptions keyProvider = new()
	{
		Transform = new ByteTransform(new byte[1] { 129 })
	};
}
