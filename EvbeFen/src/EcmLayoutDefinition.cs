/*
 * Defines a standalone ECM directly on EcuDefinition and declares each capability itself: seed-key
 * access, flashing, data reads, OBD-style calibration id and VIN, a 10400 baud link, the Stage2
 * checksum scheme and read access. Connection settings and an extra-name list live in readonly
 * fields. Log parameters come from an XML file picked by resource id and converted for this ECU
 * type and the given calibration id.
 */
using System;
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class EcmLayoutDefinition: EcuDefinition
{
	public override string DisplayName => ResourceText.GetString(34541);
	public override string ShortName => ResourceText.GetString(34515);
	public override EcuType EcuType => EcuType.Ecm;
	public override string FamilyName => ResourceText.GetString(34488);
	public override bool RequiresSeedKey => true;
	public override bool SupportsFlash => true;
	public override bool SupportsDataRead => true;
	public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.ObdStandard;
	public override bool HasCalibrationId => true;
	public override VinType VinFormat => VinType.ObdStandard;
	public override int BaudRate => 10400;
	public override Stage ChecksumScheme => Stage.Stage2;
	public override RequestKind AccessMode => RequestKind.Read;
	public override AccessOptions ConnectionSettings => connectionSettings;


	/// <summary>
	/// Loads the XML file again on every call, then converts it, passing this definition's EcuType
	/// and the caller's calibrationId to ToLogParams.
	/// </summary>
	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34481)).ToLogParams(EcuType, calibrationId);
	}


	public override string[] AdditionalNames => additionalNames;


	/// <summary>
	/// Read-write transfer mode with fixed Version and Flags values. The same instance is returned
	/// on every ConnectionSettings read.
	/// </summary>
	private readonly AccessOptions connectionSettings = new()
	{
		Kind = TransferMode.ReadWrite,
		Version = 51,
		Flags = 241
	};
	/// <summary>
	/// Holds one alternative name, resolved from ResourceText once when the instance is
	/// constructed. AdditionalNames returns this array itself.
	/// </summary>
	private readonly string[] additionalNames = new string[1] { ResourceText.GetString(34468) };
}
