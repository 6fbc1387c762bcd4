/*
 * Second OBD ECM base with the same type, seed-key, id and VIN formats and disabled layout as
 * ObdEcmBase, but its own family name. It leaves SupportsFlash, SupportsDataRead and DefaultLabel
 * for its subclasses to declare.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal abstract class ObdEcmBaseTwo: EcuDefinition
{
	public override EcuType EcuType => EcuType.Ecm;
	public override string FamilyName => ResourceText.GetString(33994);
	public override bool RequiresSeedKey => true;
	public override CalibrationIdType CalibrationIdFormat => CalibrationIdType.ObdStandard;
	public override bool HasCalibrationId => true;
	public override VinType VinFormat => VinType.ObdStandard;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Disabled, unauthenticated layout that MemoryLayout returns for every subclass that does not
	/// override it.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 2016U,
		MaxSize = 2024U
	};
}
