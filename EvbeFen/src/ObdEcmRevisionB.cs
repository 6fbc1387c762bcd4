/*
 * OBD ECM on ObdEcmBaseTwo with flashing and data reads enabled, Stage3 checksums, control access,
 * a default label and a key provider built from the single byte 3. It also introduces a virtual
 * SecurityLevel of 2.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class ObdEcmRevisionB: ObdEcmBaseTwo
{
	public override string DisplayName => ResourceText.GetString(33852);
	public override string ShortName => ResourceText.GetString(33825);
	public override bool SupportsFlash => true;
	public override Stage ChecksumScheme => Stage.Stage3;
	public override bool SupportsDataRead => true;
	public override RequestKind AccessMode => RequestKind.Control;
	public override string DefaultLabel => ResourceText.GetString(33813);
	public override TransformOptions KeyProvider => keyProvider;
	/// <summary>
	/// Declared virtual here instead of overriding a base member, so it is new to this class and
	/// subclasses may change the level.
	/// </summary>
	public virtual int SecurityLevel => 2;

	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34289)).ToLogParams(EcuType, calibrationId);
	}

	/// <summary>
	/// One ByteTransform built with byte 3, returned by every KeyProvider read.
	/// </summary>
	private readonly TransformOptions keyProvider = new()
	{
		Transform = new ByteTransform(new byte[1] { 3 })
	};
}
