using System;

/// <summary>
/// A feature that drives one of the module's routines (the twin of EcuService): the tester is
/// announced, a routine is started and polled until it reports done, then stopped.
/// </summary>
internal abstract class DeviceCommandBase : Activatable
{
    protected DeviceCommandBase(IEcuConnection connection, EcuProfile profile)
        : base(connection, profile)
    {
    }

    protected static void SendEnable(ProtocolSession session)
    {
        session.Exchange(new Request(0x3e, new byte[] { 0x01 }));
    }

    /// <summary>
    /// Starts the routine, then polls while the unit answers routine, 0x01 (running); only a
    /// final routine, 0x02 passes. Timing starts after the start reply.
    /// </summary>
    protected static void WaitForReply(ProtocolSession session, byte routine, int timeoutMs)
    {
        var pollRequest = new Request(0x31, new byte[] { routine, 0x01 });
        Reply reply = session.Exchange(new Request(0x31, new byte[] { routine, 0x00 }));
        var start = DateTime.Now;
        while (reply.Payload.Length >= 2 && reply.Payload[0] == routine && reply.Payload[1] == 0x01)
        {
            if (DateTime.Now.Subtract(start).TotalMilliseconds >= timeoutMs)
            {
                throw new TimeoutException();
            }
            reply = session.Exchange(pollRequest);
        }
        if (reply.Payload.Length < 2 || reply.Payload[0] != routine || reply.Payload[1] != 0x02)
        {
            throw new ResponseException();
        }
    }

    /// <summary>
    /// Stops the routine (0x32).
    /// </summary>
    protected static void SendDisable(ProtocolSession session, byte routine)
    {
        session.Exchange(new Request(0x32, new byte[] { routine, 0x00 }));
    }
}
