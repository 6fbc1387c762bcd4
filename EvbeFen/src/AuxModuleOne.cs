/*
 * Auxiliary module variant built on NonDumpableBase. It turns seed-key access off, resolves its
 * display, short and family names from ResourceText, and exposes one fixed, disabled memory
 * layout.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal class AuxModuleOne: NonDumpableBase
{
	public override string DisplayName => ResourceText.GetString(34326);
	public override string ShortName => ResourceText.GetString(34304);
	public override EcuType EcuType => EcuType.Aux;
	public override string FamilyName => ResourceText.GetString(34810);
	public override bool RequiresSeedKey => false;
	public override TransferOptions MemoryLayout => memoryLayout;


	/// <summary>
	/// Readonly and created once per instance, so every MemoryLayout read sees the same object. Its
	/// Timeout and MaxSize are the only values unique to this definition.
	/// </summary>
	private readonly TransferOptions memoryLayout = new()
	{
		IsEnabled = false,
		IsAuthenticated = false,
		Timeout = 1889U,
		MaxSize = 1897U
	};
}
