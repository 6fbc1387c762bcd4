/*
 * Shared base for Honda-style ECMs. It fixes the Ecm type, seed-key access, flashing, data reads,
 * Honda calibration ids, the HondaKeihin VIN format with VIN matching required, Stage7 checksums
 * and read access. Derived classes add only names and a memory layout. Four two-byte commands and
 * a reader context are kept in readonly fields, and their properties return those same objects.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal abstract class HondaEcmBase: EcuDefinition
{
	public override EcuType EcuType => EcuType.Ecm;
	public override string FamilyName => ResourceText.GetString(34359);
	public override bool RequiresSeedKey => true;
	public override bool SupportsFlash => true;
	public override bool SupportsDataRead => true;
	public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.Honda;
	public override bool HasCalibrationId => true;
	public override VinType VinFormat => VinType.HondaKeihin;
	public override bool RequiresVinMatch => true;
	public override Stage ChecksumScheme => Stage.Stage7;
	public override RequestKind AccessMode => RequestKind.Read;
	public override ReaderContext AccessConfig => accessConfig;
	public override byte[] ProbeCommand => probeCommand;
	public override byte[] ReadCommand => readCommand;
	public override byte[] WriteCommand => writeCommand;
	public override byte[] ResetCommand => resetCommand;


	/// <summary>
	/// Every Honda derivative shares this one XML log-parameter file. The file is reloaded per
	/// call, and the calibration id is handed to the conversion.
	/// </summary>
	public override LogParam[] LoadLogParams(string calibrationId)
	{
		return XmlLogParamsFile.Load(ResourceText.GetString(34348)).ToLogParams(EcuType, calibrationId);
	}


	/// <summary>
	/// Fixed at 1048576 for every derived definition, since none of them overrides it.
	/// </summary>
	public override int RetryCount => 1048576;
	/// <summary>
	/// Offset, Length and Stride are all 1 and Count is 0. One instance is returned on every
	/// AccessConfig read.
	/// </summary>
	private readonly ReaderContext accessConfig = new()
	{
		Offset = 1,
		Length = 1,
		Stride = 1,
		Count = 0
	};
	/// <summary>
	/// All four commands start with byte 34 and differ only in their second byte. Each property
	/// returns the same array, so callers must not modify it or later reads would see the change.
	/// </summary>
	private readonly byte[] probeCommand = new byte[2] { 34, 63 };
	private readonly byte[] readCommand = new byte[2] { 34, 62 };
	private readonly byte[] writeCommand = new byte[2] { 34, 65 };
	private readonly byte[] resetCommand = new byte[2] { 34, 112 };
}
