/*
 * Sends one fixed request to the ECU on a background thread, opening the session in one of two
 * ways. If the ECU definition has a memory layout, the session comes from the base class factory
 * and is wrapped in the probe and closing steps. Otherwise a session is built directly on the
 * connection with a fixed write header and is connected and disconnected around the exchange.
 * Either way, the closing step sits in a finally block.
 */
using System.Threading.Tasks;

internal class DeviceInitializer : Activatable
{
    private IEcuConnection connection;
    private readonly EcuDefinition ecm;

    private EcuDefinition Ecm
    {
        get
        {
            return ecm;
        }
    }

    public DeviceInitializer(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        this.connection = connection;
        ecm = profile.Ecm;
    }

    public async Task InitializeAsync()
    {
        // Any exception thrown by Initialize resurfaces to the caller at this await.
        await Task.Run(Initialize);
    }

    private void Initialize()
    {
        ProtocolSession session;
        Request request = new Request(184, new byte[] { 0, 0, 96, 64 });
        TransferOptions layout = Ecm.MemoryLayout;

        if (layout != null)
        {
            session = CreateHandler(Ecm);
            ExecuteProbe(Ecm, session);
            try
            {
                session.Exchange(request);
            }
            finally
            {
                ExecuteFinally(Ecm, session);
            }
            return;
        }

        AccessOptions header = new AccessOptions
        {
            Kind = TransferMode.Write,
            IsFinal = true,
            Version = 16,
            Flags = 240
        };
        session = new EcuSession(connection, 4800, header);
        session.Connect();
        try
        {
            session.Exchange(request);
        }
        finally
        {
            session.Disconnect();
        }
    }
}
