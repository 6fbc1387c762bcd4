/*
 * A StandardFlashWriter variant with UseAlternateMode set to true, so attaching probes each
 * parameter instead of excluding all of them. It also advertises a different read method.
 */
using EvbeFen;
using EvbeFen.Logging;

internal class AlternateFlashWriter : StandardFlashWriter
{
	public override string[] AllowedReadMethods => allowedReadMethods;

	private readonly string[] allowedReadMethods = new string[1] { ErrorMessages.Message12801 };

	private readonly bool alternateMode = true;

	protected override bool UseAlternateMode => alternateMode;

	public AlternateFlashWriter(Message connection)
		: base(connection)
	{
	}
}
