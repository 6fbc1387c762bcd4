/// <summary>
/// Simulated unit with the basic emulator's replies only (identification, session control,
/// security access, routines, download).
/// </summary>
internal class ImageDecoder : MessageProcessor
{
}
