/*
 * Simulates an ECU that answers diagnostic requests and dispatches each request on its first byte,
 * the service ID, to a handler for OBD mode 1 or for one of the UDS services listed in
 * ProcessRequest. Handlers check the request length and reply either through SendPayload with the
 * echoed or computed data, or through SendCommand with a UDS negative response code (0x13 wrong
 * length, 0x12 sub-function not supported, 0x31 out of range). Two pieces of state persist between
 * requests: whether DTCs were cleared, and the dynamic identifiers defined through service 0x2C.
 * Reads of an identifier in the range F300–F301 are assembled from slices of static identifiers
 * defined earlier.
 */
using EvbeFen;
using System.Collections.Generic;
using System.Threading;

internal class ProtocolHandler : EcuProtocol
{
    /// <summary>
    /// The only identifiers that service 0x2C may define or clear, and the range that
    /// ReadIdentifier treats as dynamic.
    /// </summary>
    private const ushort DynamicIdFirst = 0xF300;
    private const ushort DynamicIdLast = 0xF301;

    /// <summary>
    /// Set by a clear-all request; once true, the DTC report is empty, and nothing in this class
    /// sets it back to false.
    /// </summary>
    private bool dtcsCleared = false;

    protected override string ParamFileName => StringTable.GetString(27314);

    public override void ProcessRequest(byte[] request)
    {
        // Service IDs not handled here, and a request that breaks out of the switch, fall through
        // to the base class.
        switch (request[0])
        {
            case 0x01:
                HandleObdMode1(request);
                return;
            case 0x10:
                HandleSessionControl(request);
                return;
            case 0x11:
                HandleEcuReset(request);
                return;
            case 0x14:
                HandleClearDtc(request);
                return;
            case 0x19:
                HandleReadDtc(request);
                return;
            case 0x22:
                HandleReadDataById(request);
                return;
            case 0x28:
                HandleCommunicationControl(request);
                return;
            case 0x2C:
                HandleDynamicDefine(request);
                return;
            case 0x31:
                HandleRoutineControl(request);
                return;
            case 0x85:
                HandleControlDtcSetting(request);
                return;
        }
        base.ProcessRequest(request);
    }

    private void HandleObdMode1(byte[] request)
    {
        // A two-byte request for PID 0x01 or 0x41 goes to HandleSubCommand instead of the PID
        // table.
        if (request.Length == 2 && (request[1] == 0x01 || request[1] == 0x41))
        {
            HandleSubCommand(request);
            return;
        }

        Thread.Sleep(10);

        UpdateSampling();
        var response = new List<byte>();
        // Every byte after the service ID is a PID, and each answer is appended as the PID
        // followed by its data. For example, 01 00 20 yields 00 plus four bytes, then 20 plus four
        // bytes. A single unknown PID aborts the whole reply with 0x31, and no partial data is
        // sent.
        for (int i = 1; i < request.Length; i++)
        {
            var pid = request[i];
            var data = ReadPid(pid);
            if (data == null)
            {
                SendCommand(request, 0x31);
                return;
            }
            response.Add(pid);
            response.AddRange(data);
        }

        SendPayload(request, response.ToArray());
    }

    private void HandleSessionControl(byte[] request)
    {
        if (request.Length != 2)
        {
            SendCommand(request, 0x13);
            return;
        }

        var session = request[1];

        // Only sessions 0x01 and 0x03 are accepted, and the reply echoes the session byte.
        switch (session)
        {
            case 0x01:
            case 0x03:
                SendPayload(request, new byte[] { session });
                break;
            default:
                SendCommand(request, 0x12);
                break;
        }
    }

    private void HandleEcuReset(byte[] request)
    {
        if (request.Length != 2)
        {
            SendCommand(request, 0x13);
            return;
        }

        // Any reset type is accepted and echoed back, with no state changed.
        SendPayload(request, new byte[] { request[1] });
    }

    private void HandleClearDtc(byte[] request)
    {
        var groupOfDtc = EndianBitConverter.ToUInt24(request, EvbeFen.Endian.Big, 1);
        // Only the all-groups value 0xFFFFFF is accepted; any narrower group raises
        // ProtocolException.
        if (groupOfDtc != 0x00FFFFFF)
        {
            throw new ProtocolException(request);
        }

        dtcsCleared = true;
        // The positive reply echoes the three group bytes that follow the service ID.
        SendPayload(request, ArrayExtensions.SkipFirst<byte>(request, 1));
    }

    private void HandleReadDtc(byte[] request)
    {
        byte[] response = null;

        var reportType = request[1];
        switch (reportType)
        {
            // Only report type 0x02 is answered. Any other type leaves response null, which raises
            // ProtocolException below.
            case 0x02:
                {
                    var statusMask = request[2];
                    uint[] dtcs = dtcsCleared ? new uint[] { } : new uint[] { 0x12B304, 0x1C2001 };
                    // Each record takes four bytes: the three-byte DTC, big-endian, followed by a
                    // byte left at zero. Two DTCs give a 10-byte reply, and a cleared state gives
                    // just the type and mask.
                    response = new byte[2 + 4 * dtcs.Length];
                    response[0] = reportType;
                    response[1] = statusMask;
                    for (int i = 0; i < dtcs.Length; i++)
                    {
                        EndianBitConverter.WriteUInt24(dtcs[i], EvbeFen.Endian.Big, response, 2 + 4 * i);
                    }
                    break;
                }
            default:
                break;
        }

        if (response == null)
        {
            throw new ProtocolException(request);
        }

        SendPayload(request, response);
    }

    /// <summary>
    /// One slice of a dynamic identifier: source static identifier, zero-based start and byte
    /// count.
    /// </summary>
    private struct StoredEntry
    {
        public ushort Key;
        public int Offset;
        public int Length;
    }

    /// <summary>
    /// Maps each defined dynamic identifier to its slices in definition order; defining it again
    /// appends rather than replaces.
    /// </summary>
    private Dictionary<ushort, List<StoredEntry>> dynamicIdentifiers = new Dictionary<ushort, List<StoredEntry>>();

    private void HandleReadDataById(byte[] request)
    {
        // Length 3 carries one two-byte identifier and length 5 carries two. For example, 22 F1 01
        // reads F101 alone.
        if (request.Length != 3 && request.Length != 5)
        {
            SendCommand(request, 0x13);
            return;
        }

        Thread.Sleep(10);

        UpdateSampling();
        var response = new List<byte>();
        for (int i = 1; i < request.Length; i += 2)
        {
            var identifier = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, i);
            var data = ReadIdentifier(identifier);
            if (data == null)
            {
                SendCommand(request, 0x31);
                return;
            }
            // Each answer is prefixed with its identifier in big-endian order, so replies for two
            // identifiers can be told apart.
            response.AddRange(EndianBitConverter.GetBytes(identifier, EvbeFen.Endian.Big));
            response.AddRange(data);
        }

        SendPayload(request, response.ToArray());
    }

    private void HandleCommunicationControl(byte[] request)
    {
        if (request.Length < 3)
        {
            SendCommand(request, 0x13);
            return;
        }

        SendPayload(request, new byte[] { request[1] });
    }

    private void HandleDynamicDefine(byte[] request)
    {
        if (request.Length < 4)
        {
            SendCommand(request, 0x13);
            return;
        }

        var subFunction = request[1];
        var identifier = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, 2);

        // The range check runs before the sub-function is examined, so even a clear request for
        // another identifier gets 0x31.
        if (identifier < DynamicIdFirst || identifier > DynamicIdLast)
        {
            SendCommand(request, 0x31);
            return;
        }

        switch (subFunction)
        {
            case 0x01: // Define by identifier
                {
                    // The define request is service, sub-function, two bytes of target identifier,
                    // two bytes of source identifier, a position byte and a size byte.
                    if (request.Length != 8)
                    {
                        SendCommand(request, 0x13);
                        return;
                    }

                    if (!dynamicIdentifiers.TryGetValue(identifier, out List<StoredEntry> entries))
                    {
                        entries = new List<StoredEntry>();
                        dynamicIdentifiers.Add(identifier, entries);
                    }

                    var entry = new StoredEntry();
                    entry.Key = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, 4);
                    // The request gives a 1-based position, so position 1 becomes offset 0.
                    entry.Offset = request[6] - 1;
                    entry.Length = request[7]; // Size

                    var response = new byte[] { subFunction };

                    entries.Add(entry);
                    SendPayload(request, response);
                    break;
                }
            case 0x03: // Clear
                {
                    if (request.Length != 4)
                    {
                        SendCommand(request, 0x13);
                        return;
                    }

                    // Clearing drops every slice of the identifier, so a later read returns null
                    // and the client gets 0x31 until it is defined again.
                    if (dynamicIdentifiers.ContainsKey(identifier))
                    {
                        dynamicIdentifiers.Remove(identifier);
                    }

                    var response = new byte[] { subFunction };

                    SendPayload(request, response);
                    break;
                }
            default:
                throw new ProtocolException(request);
        }
    }

    private void HandleRoutineControl(byte[] request)
    {
        if (request.Length < 4)
        {
            SendCommand(request, 0x13);
            return;
        }

        var subFunction = request[1];
        // Only sub-function 0x01 is answered; every other value gets 0x12.
        if (subFunction != 0x01)
        {
            SendCommand(request, 0x12);
            return;
        }

        var routine = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, 2);
        switch (routine)
        {
            case 0x0F0C:
            case 0x1003:
            case 0xF030:
                // Three routine IDs are accepted, and the reply echoes the sub-function and the
                // two routine ID bytes.
                SendPayload(request, new byte[] { request[1], request[2], request[3] });
                break;
            default:
                SendCommand(request, 0x12);
                break;
        }
    }

    private void HandleControlDtcSetting(byte[] request)
    {
        if (request.Length < 2)
        {
            SendCommand(request, 0x13);
            return;
        }

        // Any setting type is accepted and echoed back.
        SendPayload(request, new byte[] { request[1] });
    }

    private byte[] ReadIdentifier(ushort identifier)
    {
        // Identifiers inside the dynamic range never reach the static table, even if they are not
        // defined.
        if (DynamicIdFirst <= identifier && identifier <= DynamicIdLast)
        {
            return ReadDynamicIdentifier(identifier);
        }

        return ReadStaticIdentifier(identifier);
    }

    private byte[] ReadDynamicIdentifier(ushort identifier)
    {
        if (!dynamicIdentifiers.TryGetValue(identifier, out List<StoredEntry> entries))
        {
            return null;
        }

        var response = new List<byte>();
        // The reply is the concatenation of each slice in the order it was defined. For example, a
        // single slice of F101 at offset 0 with length 4 returns the first four bytes of F101's
        // data.
        foreach (var entry in entries)
        {
            var source = ReadStaticIdentifier(entry.Key);
            response.AddRange(ArrayExtensions.Slice<byte>(source, entry.Offset, entry.Length));
        }

        return response.ToArray();
    }

    private byte[] ReadStaticIdentifier(ushort identifier)
    {
        switch (identifier)
        {
            // F101 has fixed data. Every other identifier is answered by BuildReadPayload, so a
            // static read never returns null here.
            case 0xF101:
                return new byte[] { 0x01, 0x01, 0x00, 0x05, 0x16, 0x02, 0x25, 0x8A, 0x21, 0xAF, 0x01, 0x00, 0x00, 0x01, 0x23, 0x00, 0x00, 0x01, 0x00, 0x00, 0x19, 0xDE, 0x01, 0x13, 0x01, 0x06, 0x00, 0x00, 0x19, 0xDC, 0x01, 0x45, 0x01, 0x08, 0x00, 0x00, 0x21, 0x57, 0x1D, 0xA0, 0x01, 0x08, 0x00, 0x00, 0x20, 0xDC, 0x1D, 0xA0, 0x03, 0x05, 0x00, 0x00, 0x0B, 0x0A, 0x00, 0x2E, 0x01 };
            default:
                return BuildReadPayload(ErrorMessages.Message33282, identifier, 3);
        }
    }

    private byte[] ReadPid(ushort pid)
    {
        switch (pid)
        {
            case 0x00:
                return new byte[] { 0xbe, 0x3f, 0xa8, 0x13 };
            case 0x20:
                return new byte[] { 0xa0, 0x07, 0xb0, 0x11 };
            case 0x40:
                return new byte[] { 0xfe, 0xd0, 0x84, 0x11 };
            case 0x60:
                return new byte[] { 0x01, 0x00, 0x00, 0x00 };
            // These four PIDs return null, which makes HandleObdMode1 reject the whole request
            // with 0x31.
            case 0x80:
            case 0xA0:
            case 0xC0:
            case 0xE0:
                return null;
            default:
                return BuildReadPayload(ErrorMessages.Message33280, pid, 0);
        }
    }
}
