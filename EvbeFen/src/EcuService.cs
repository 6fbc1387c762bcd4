/*
 * Static helpers let derived ECU services build a Request, send it through a ProtocolHandler2 and,
 * in two cases, poll until the reply leaves a pending state. WaitForAcknowledge and ReadVerified
 * follow the same pattern. They send a start request, then keep sending a poll request while the
 * reply echoes the pending marker. They throw if timeoutMs passes or if the final reply lacks the
 * success marker. The other helpers send one request and ignore the reply, and no state is kept
 * between calls.
 */
using System;

abstract class EcuService : BaseService
{
    protected EcuService(IEcuSession session, EcuProvider provider)
        : base(session, provider)
    {
    }

    protected static void SendActivation(ProtocolHandler2 handler)
    {
        var request = new Request(0x3e, new byte[] { 0x01 });
        handler.SendAndReceive(request);
    }

    /// <summary>
    /// A reply echoing routine with second byte 0x01 means pending. Only a final reply of routine
    /// then 0x02 counts as success, and any other reply throws the same message as the timeout.
    /// </summary>
    protected static void WaitForAcknowledge(ProtocolHandler2 handler, byte routine, int timeoutMs)
    {
        var pollRequest = new Request(0x31, new byte[] { routine, 0x01 });

        var startRequest = new Request(0x31, new byte[] { routine, 0x00 });

        var response = handler.SendAndReceive(startRequest);

        // The timer starts after the first reply, so the start request's round trip does not count
        // toward timeoutMs. Time is checked only before each poll.
        var start = DateTime.Now;

        while ((response.Data.Length >= 2) && (response.Data[0] == routine) && (response.Data[1] == 0x01))
        {
            var now = DateTime.Now;
            var elapsed = now.Subtract(start);

            if (elapsed.TotalMilliseconds >= timeoutMs)
            {
                throw new Exception(StringTable.GetString(37288));
            }

            response = handler.SendAndReceive(pollRequest);
        }

        if ((response.Data.Length < 2) || (response.Data[0] != routine) || (response.Data[1] != 0x02))
        {
            throw new Exception(StringTable.GetString(37288));
        }
    }

    protected static void SendSelection(ProtocolHandler2 handler, byte selection)
    {
        var request = new Request(0x32, new byte[] { selection, 0x00 });

        handler.SendAndReceive(request);
    }

    protected static void ReadVerified(ProtocolHandler2 handler, ushort identifier, int timeoutMs)
    {
        // The identifier is split big-endian: 0x1234 gives high 0x12 and low 0x34, and the reply
        // must echo these in bytes 1 and 2.
        var high = (byte)(identifier >> 0x08);
        var low = (byte)identifier;

        var startRequest = new Request(0x31, new byte[] { 0x01, high, low });

        var pollRequest =
            new Request(0x31, new byte[] { 0x03, high, low });

        var response = handler.SendAndReceive(startRequest);

        var start = DateTime.Now;

        // Reply byte 0 is not checked. A 0x32 in byte 3 means pending and 0x30 means done.
        while ((response.Data.Length >= 4) && (response.Data[1] == high) && (response.Data[2] == low) && (response.Data[3] == 0x32))
        {
            var now = DateTime.Now;
            var elapsed = now.Subtract(start);

            if (elapsed.TotalMilliseconds >= timeoutMs)
            {
                throw new Exception(StringTable.GetString(36949));
            }

            response = handler.SendAndReceive(pollRequest);
        }

        if ((response.Data.Length < 4) || (response.Data[1] != high) || (response.Data[2] != low) || (response.Data[3] != 0x30))
        {
            throw new Exception(StringTable.GetString(36949));
        }
    }

    /// <summary>
    /// Sends sub-function 0x02 for the identifier without checking the reply.
    /// </summary>
    protected static void SendWrite(ProtocolHandler2 handler, ushort identifier)
    {
        var high = (byte)(identifier >> 0x08);
        var low = (byte)identifier;

        var request = new Request(0x31, new byte[] { 0x02, high, low });

        handler.SendAndReceive(request);
    }
}
