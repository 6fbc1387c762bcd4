/// <summary>
/// A profile's own follow-up handler (EcuProfile.ConfigType): created on the connection, it does
/// the whole follow-up in Run in place of the per-unit services.
/// </summary>
internal abstract class ProtocolHandlerBase2
{
    protected ProtocolHandlerBase2(IEcuConnection connection)
    {
        Connection = connection;
    }

    protected IEcuConnection Connection { get; }

    public abstract void Run();
}
