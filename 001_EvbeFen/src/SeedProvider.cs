/// <summary>
/// Simulated unit with the device simulation's replies only (the twin of PacketDispatcher).
/// </summary>
internal class SeedProvider : EcuProtocol
{
}
