/*
 * Common base for OBD-style ECMs. It fixes the Ecm type, seed-key access, OBD calibration id and
 * VIN formats, flashing, data reads, a resource-backed default label and a disabled memory layout.
 * Subclasses supply names, checksum scheme, access mode, log parameters and any key provider.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal abstract class ObdEcmBase: EcuDefinition
{
	public override EcuType EcuType => EcuType.Ecm;
	public override string FamilyName => ResourceText.GetString(34738);
	public override bool RequiresSeedKey => true;
	public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.ObdStandard;
	public override bool HasCalibrationId => true;
	public override VinType VinFormat => VinType.ObdStandard;
	public override TransferOptions MemoryLayout => memoryLayout;
	public override bool SupportsFlash => true;
	public override bool SupportsDataRead => true;
	public override string DefaultLabel => ResourceText.GetString(34731);


	/// <summary>
	/// Same numbers as ObdEcmBaseTwo and StandardEcmDefinition, though each class holds its own
	/// instance. It is disabled and unauthenticated.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016U,
		MaxSize = 2024U
	};
}
