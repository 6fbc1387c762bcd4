/// <summary>
/// The K-line module's probe (EcmExtendedBase): the session opens no link by itself, so the probe
/// starts communication (0x81), the one-byte request that opens a KWP2000 K-line link.
/// </summary>
internal class SimpleRequestProcessor : ProtocolInterpreter
{
    public SimpleRequestProcessor() : base(new byte[0])
    {
    }

    public override void Interpret(ProtocolSession session)
    {
        session.Exchange(new Request(0x81));
    }
}
