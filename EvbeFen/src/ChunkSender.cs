/// <summary>
/// The ROM programmer a module definition names as its ProtocolType; the definitions show nothing
/// of its own, so it programs the module as FlashProgrammer does.
/// </summary>
internal class ChunkSender : FlashProgrammer
{
    public ChunkSender(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
    }
}
