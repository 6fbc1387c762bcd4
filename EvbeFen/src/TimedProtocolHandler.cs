/// <summary>
/// Simulated unit on the session handler (session control, timed status routine, clears and
/// reads) with its default replies.
/// </summary>
internal class TimedProtocolHandler : SessionProtocolHandler
{
}
