/*
 * Base for modules that can be read but not flashed. SupportsFlash is false, SupportsDataRead is
 * true and access is control; everything else comes from subclasses or EcuDefinition.
 */
using System.Runtime.CompilerServices;
using EvbeFen;
using EvbeFen.XmlFiles;
using EvbeFen.Logging;

internal abstract class NonDumpableBase: EcuDefinition
{
	public override bool SupportsFlash => false;
	public override bool SupportsDataRead => true;
	public override RequestKind AccessMode => RequestKind.Control;

}
