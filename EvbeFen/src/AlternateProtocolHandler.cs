/// <summary>
/// Simulated unit on the diagnostic protocol handler (supported data, memory reads, mode and
/// routine control) with its default replies.
/// </summary>
internal class AlternateProtocolHandler : ProtocolHandlerBase
{
}
