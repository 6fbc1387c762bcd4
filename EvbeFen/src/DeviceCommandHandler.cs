/// <summary>
/// Simulated unit on the request handler (session control, timed status routine, clears and
/// reads) with its default replies (the twin of TimedProtocolHandler).
/// </summary>
internal class DeviceCommandHandler : RequestHandlerBase
{
}
