/*
 * Holds one protocol session, built from the ECU definition at construction, across an activation.
 * Entering runs the probe step on it, and leaving runs the closing step. In between, Reset resends
 * DeviceInitializer's fixed request, and Verify reports whether a one-code request returns
 * anything other than Reg01. Both run on background threads through their async wrappers.
 */
using System.Threading.Tasks;

internal class DeviceProbe : Activatable
{
    private readonly EcuDefinition ecm;
    private readonly ProtocolSession session;

    private EcuDefinition Ecm
    {
        get
        {
            return ecm;
        }
    }

    private ProtocolSession Session
    {
        get
        {
            return session;
        }
    }

    public DeviceProbe(IEcuConnection connection, EcuProfile profile) : base(connection, profile)
    {
        ecm = profile.Ecm;
        session = CreateHandler(Ecm);
    }

    protected override void OnEntered()
    {
        base.OnEntered();
        ExecuteProbe(Ecm, Session);
    }

    protected override void OnLeft()
    {
        ExecuteFinally(Ecm, Session);
        base.OnLeft();
    }

    public async Task ResetAsync()
    {
        await Task.Run(Reset);
    }

    public async Task<bool> VerifyAsync()
    {
        return await Task.Run<bool>(Verify);
    }

    private void Reset()
    {
        Session.Exchange(new Request(184, new byte[] { 0, 0, 96, 64 }));
    }

    private bool Verify()
    {
        Reply reply;
        // The reply is discarded, so only the returned register decides the result.
        return Session.SendAndReceive(new Request(62), out reply) != RegisterId.Reg01;
    }
}
