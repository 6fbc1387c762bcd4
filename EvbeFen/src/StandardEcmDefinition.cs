/*
 * Standalone OBD ECM declared on EcuDefinition with every capability stated directly: seed-key
 * access, flashing, data reads, OBD calibration id and VIN, Stage2 checksums and read access. It
 * matches EcmLayoutDefinition on those points, but carries a disabled memory layout instead of
 * connection settings and a baud rate. It also has its own log-parameter file and extra name.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class StandardEcmDefinition: EcuDefinition
{
	public override string DisplayName => ResourceText.GetString(33088);
	public override string ShortName => ResourceText.GetString(33076);
	public override EcuType EcuType => EcuType.Ecm;
	public override string FamilyName => ResourceText.GetString(33048);
	public override bool RequiresSeedKey => true;
	public override bool SupportsFlash => true;
	public override bool SupportsDataRead => true;
	public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.ObdStandard;
	public override bool HasCalibrationId => true;
	public override VinType VinFormat => VinType.ObdStandard;
	public override Stage ChecksumScheme => Stage.Stage2;
	public override RequestKind AccessMode => RequestKind.Read;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Loads its dedicated XML file on each call and converts it using this ECU type and the given
	/// calibration id.
	/// </summary>
	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(33041)).ToLogParams(EcuType, calibrationId);
	}


	public override string[] AdditionalNames => additionalNames;


	/// <summary>
	/// Disabled, unauthenticated layout with the same Timeout and MaxSize values as ObdEcmBase and
	/// ObdEcmBaseTwo.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016U,
		MaxSize = 2024U
	};
	/// <summary>
	/// Resolved from ResourceText once at construction. AdditionalNames returns this array itself
	/// rather than a copy.
	/// </summary>
	private readonly string[] additionalNames = new string[1] { ResourceText.GetString(33028) };
}
