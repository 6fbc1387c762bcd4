/// <summary>
/// Simulated unit with the device simulation's replies only (the twin of PacketDispatcher).
/// </summary>
internal class SeedProvider : EcuProtocol
{
    /// <summary>
    /// The value the vehicles' entry step chains (MenuBuilder and the command groups) draw for a code;
    /// each leads its chain on to the step that comes next. A code no chain uses has none (-1).
    /// </summary>
    internal static int Next(int code)
    {
        switch (code)
        {
            case 40: return 4;
            case 45: return -1;
            case 56: return -5;
            default: return -1;
        }
    }
}
