using System.Diagnostics;

/// <summary>
/// The K-line module's close after the work (EcmExtendedBase): stops communication (0x82); as the
/// work is done by then, a refusal is only a warning.
/// </summary>
internal class ResponseWarningProcessor : ProtocolInterpreter
{
    public ResponseWarningProcessor() : base(new byte[0])
    {
    }

    public override void Interpret(ProtocolSession session)
    {
        try
        {
            session.Exchange(new Request(0x82));
        }
        catch (ProtocolException e)
        {
            Trace.TraceWarning(e.Message);
        }
    }
}
