/*
 * Refines ObdEcmBase with its own names, the Stage3 checksum scheme, write access and a key
 * provider built from a one-byte ByteTransform. Log parameters are read from a dedicated XML
 * resource.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class EcmSignedVariantB: ObdEcmBase
{
	public override string DisplayName => ResourceText.GetString(34646);
	public override string ShortName => ResourceText.GetString(34619);
	public override Stage ChecksumScheme => Stage.Stage3;
	public override RequestKind AccessMode => RequestKind.Write;
	public override TransformOptions KeyProvider => keyProvider;


	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34606)).ToLogParams(EcuType, calibrationId);
	}
	/// <summary>
	/// A single ByteTransform, constructed with the one byte 129, serves every KeyProvider read.
	/// </summary>
	private readonly TransformOptions keyProvider = new()
	{
		Transform = new ByteTransform(new byte[1] { 129 })
	};
}
