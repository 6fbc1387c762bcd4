/*
 * Describes one auxiliary module variant on NonDumpableBase. Names are looked up from ResourceText
 * by id, seed-key access is off, and MemoryLayout returns a fixed layout marked disabled and
 * unauthenticated.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleFive: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34221);
	public override string ShortName => ResourceText.GetString(34215);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(34193);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Built once per instance. Only the Timeout and MaxSize numbers set it apart from the sibling
	/// auxiliary layouts, which are also disabled and unauthenticated.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1798U,
		MaxSize = 1806U
	};
}
