/// <summary>
/// Simulated unit with the basic session's replies only (the twin of ImageDecoder).
/// </summary>
internal class ScoreHandler : ChannelSession
{
}
