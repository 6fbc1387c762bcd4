/// <summary>
/// Simulated unit on the command processor (supported data, memory reads, mode and routine
/// control) with its default replies (the twin of AlternateProtocolHandler).
/// </summary>
internal class SecondaryCommandHandler : CommandProcessorBase
{
}
