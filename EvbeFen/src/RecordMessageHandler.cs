/*
 * Answers byte-array requests: ProcessMessage picks a handler by the request's first byte, and the
 * base class gets any byte it does not list. Handlers reply through SendPositiveResponse, or
 * through SendNegativeResponse with an optional one-byte code, and some malformed requests throw
 * SettingsDataException instead. Two pieces of state last across calls. A flag set by the clear
 * handler empties later trouble-code reports, and a table of dynamic IDs is built by the define
 * handler and read by the read-by-ID handler, so an ID must be defined before it can be read.
 */
using System.Collections.Generic;
using System.Threading;
using EvbeFen;

class RecordMessageHandler : MessageHandlerBase
{
    protected override string ServiceLabel
    {
        get
        {
            return ResourceText.GetString(10312);
        }
    }

    const ushort FirstDynamicId = 0xf300;
    const ushort LastDynamicId = 0xf301;
    /// <summary>
    /// Maps each dynamic ID to its entries in the order they were defined, and reads concatenate
    /// them in that order.
    /// </summary>
    private Dictionary<ushort, List<RecordEntry>> dynamicRecords = new Dictionary<ushort, List<RecordEntry>>();

    /// <summary>
    /// Set only by HandleClearTroubleCodes and never reset in this class, so trouble-code reports
    /// stay empty for the rest of this handler's life.
    /// </summary>
    private bool troubleCodesCleared;

    public override void ProcessMessage(byte[] message)
    {
        switch (message[0])
        {
            case 0x01:
                HandleCurrentData(message); break;
            case 0x10:
                HandleSessionControl(message); break;
            case 0x14:
                HandleClearTroubleCodes(message); break;
            case 0x19:
                HandleReadTroubleCodes(message); break;
            case 0x22:
                HandleReadDataById(message); break;
            case 0x2C:
                HandleDefineDataId(message); break;
            default:
                base.ProcessMessage(message); break;
        }
    }

    private void HandleCurrentData(byte[] request)
    {
        // A two-byte request asking for item 1 or 65 alone gets the negative response with no
        // explicit code, before any pause or data lookup.
        if (request.Length == 2)
        {
            if (request[1] == 1)
            {
                SendNegativeResponse(request);
                return;
            }
            else if (request[1] == 65)
            {
                SendNegativeResponse(request);
                return;
            }
        }

        Thread.Sleep(10);

        BeginResponse();
        List<byte> response = new List<byte>();
        // Each byte after the first is an item number, and the reply pairs each number with its
        // data. For example, {0x01, 0x00} gives the payload {0x00, 0xBE, 0x3F, 0xA8, 0x13}.
        for (int index = 1; index < request.Length; ++index)
        {
            byte pid = request[index];
            byte[] data = GetCurrentData(pid);
            if (data == null)
            {
                // One unknown item aborts the whole reply with code 0x31, and the partly built
                // list is dropped.
                SendNegativeResponse(request, 0x31);
                return;
            }
            response.Add(pid);
            response.AddRange(data);
        }

        SendPositiveResponse(request, response.ToArray());
    }

    private void HandleSessionControl(byte[] request)
    {
        // Exactly one session byte is required. Sessions 1 and 3 are echoed back, and any other
        // value gets code 0x12.
        if (request.Length != 2)
        {
            SendNegativeResponse(request, 0x13);
            return;
        }

        byte session = request[1];
        switch (session)
        {
            case 1:
            case 3:
                SendPositiveResponse(request, new byte[] { session });
                break;
            default:
                SendNegativeResponse(request, 0x12);
                break;
        }
    }

    private void HandleClearTroubleCodes(byte[] request)
    {
        // Reads three bytes starting at index 1 as a big-endian group value;
        // only that exact value clears the codes.
        if (((request[1] << 16) | (request[2] << 8) | request[3]) == 0xffffff)
        {
            // Any other group value throws rather than sending a negative response.
            troubleCodesCleared = true;
            SendPositiveResponse(request, ArrayExtensions.SkipFirst<byte>(request, 1));
        }
        else
        {
            throw new SettingsDataException(request);
        }
    }

    private void HandleReadTroubleCodes(byte[] request)
    {
        byte reportType = request[1];
        // Only report type 2 is served. The status mask is echoed and is not used to filter the
        // codes.
        if (reportType != 2)
        {
            throw new SettingsDataException(request);
        }

        byte statusMask = request[2];

        uint[] codes = troubleCodesCleared ? new uint[0] : new uint[] { 0x12b304, 0x1c2001 };

        // The layout is report type, then mask, then four big-endian bytes per code. That gives 10
        // bytes with both codes, and 2 bytes after a clear.
        byte[] response = new byte[2 + 4 * codes.Length];
        response[0] = reportType;
        response[1] = statusMask;

        for (int i = 0; i < codes.Length; ++i)
        {
            EndianConverter.WriteUInt32(codes[i], Endian.Big, response, 2 + 4 * i);
        }

        SendPositiveResponse(request, response);
    }

    private void HandleReadDataById(byte[] request)
    {
        // A length of 3 or 5 means one or two 16-bit IDs after the service byte.
        if (request.Length != 3 && request.Length != 5)
        {
            SendNegativeResponse(request, 0x13);
            return;
        }

        Thread.Sleep(10);

        BeginResponse();
        List<byte> response = new List<byte>();
        // Each ID is echoed in big-endian form ahead of its data. A missing ID, including a
        // dynamic ID that has not been defined, aborts the reply with code 0x31.
        for (int index = 1; index < request.Length; index += 2)
        {
            ushort dataId = EndianConverter.ReadUInt16(request, Endian.Big, index);
            byte[] data = GetDataById(dataId);
            if (data == null)
            {
                SendNegativeResponse(request, 0x31);
                return;
            }
            response.AddRange(EndianConverter.UInt16ToBytes(dataId, Endian.Big));
            response.AddRange(data);
        }

        SendPositiveResponse(request, response.ToArray());
    }

    private void HandleDefineDataId(byte[] request)
    {
        if (request.Length < 4)
        {
            SendNegativeResponse(request, 0x13);
            return;
        }

        byte subFunction = request[1];
        ushort dataId = EndianConverter.ReadUInt16(request, Endian.Big, 2);

        // The range check comes before the sub-function check, so an out-of-range ID gets code
        // 0x31 even when its sub-function would otherwise throw.
        if (dataId < FirstDynamicId || dataId > LastDynamicId)
        {
            SendNegativeResponse(request, 0x31);
            return;
        }

        switch (subFunction)
        {
            case 1:
                {
                    // Bytes 4–5 give the source ID, byte 6 gives a one-based start position and
                    // byte 7 gives a length. For example, {0x2C, 0x01, 0xF3, 0x00, 0xF1, 0x01,
                    // 0x03, 0x02} adds the entry Key 0xF101, Offset 2, Length 2.
                    if (request.Length != 8)
                    {
                        SendNegativeResponse(request, 0x13);
                        return;
                    }

                    List<RecordEntry> entries = null;

                    if (!dynamicRecords.TryGetValue(dataId, out entries))
                    {
                        entries = new List<RecordEntry>();
                        dynamicRecords.Add(dataId, entries);
                    }

                    RecordEntry entry = new RecordEntry();
                    entry.Key = EndianConverter.ReadUInt16(request, Endian.Big, 4);
                    entry.Offset = request[6] - 1;
                    entry.Length = request[7];
                    // Repeated definitions append to the list, so the data for one ID grows with
                    // each definition until sub-function 3 clears it.
                    entries.Add(entry);

                    break;
                }
            case 3:
                {
                    if (request.Length != 4)
                    {
                        SendNegativeResponse(request, 0x13);
                        return;
                    }

                    // Clearing an ID that has no definition still gets a positive reply.
                    if (dynamicRecords.ContainsKey(dataId))
                    {
                        dynamicRecords.Remove(dataId);
                    }

                    break;
                }
            default:
                {
                    throw new SettingsDataException(request);
                }
        }

        SendPositiveResponse(request, new byte[] { subFunction });
    }

    private byte[] GetDataById(ushort dataId)
    {
        if (dataId >= FirstDynamicId && dataId <= LastDynamicId)
        {
            return GetDynamicData(dataId);
        }
        else
        {
            return GetStaticData(dataId);
        }
    }

    private byte[] GetDynamicData(ushort dataId)
    {
        List<RecordEntry> entries = null;

        if (!dynamicRecords.TryGetValue(dataId, out entries))
        {
            return null;
        }

        List<byte> result = new List<byte>();
        // Sources are resolved only through GetStaticData, so a source ID inside the dynamic range
        // is not expanded through other definitions.
        foreach (RecordEntry entry in entries)
        {
            byte[] source = GetStaticData(entry.Key);
            // With the entry from the earlier example, the reply takes the bytes at indexes 2 and
            // 3 of the 0xF101 data.
            result.AddRange(ArrayExtensions.Slice<byte>(source, entry.Offset, entry.Length));
        }

        return result.ToArray();
    }

    private byte[] GetStaticData(ushort dataId)
    {
        if (dataId == 0xf101)
            return new byte[] {
                0x01, 0x01, 0x00, 0x05, 0x16, 0x02, 0x25, 0x8A, 0x21, 0xAF, 0x01, 0x00, 0x00, 0x01, 0x23, 0x00,
                0x00, 0x01, 0x00, 0x00, 0x19, 0xDE, 0x01, 0x13, 0x01, 0x06, 0x00, 0x00, 0x19, 0xDC, 0x01, 0x45,
                0x01, 0x08, 0x00, 0x00, 0x21, 0x57, 0x1D, 0xA0, 0x01, 0x08, 0x00, 0x00, 0x20, 0xDC, 0x1D, 0xA0,
                0x03, 0x05, 0x00, 0x00, 0x0B, 0x0A, 0x00, 0x2E, 0x01
            };
        else
            return ReadParameter(ParameterNames.NameFor33282, dataId, 3);
    }

    private byte[] GetCurrentData(ushort pid)
    {
        switch (pid)
        {
            case 0:
                return new byte[] { 0xBE, 0x3F, 0xA8, 0x13 };
            case 32:
                return new byte[] { 0xA0, 0x07, 0xB0, 0x11 };
            case 64:
                return new byte[] { 0xFE, 0xD0, 0x84, 0x11 };
            case 0x60:
                return new byte[] { 0x01, 0x00, 0x00, 0x00 };
            case 0x80:
            case 0xA0:
            case 0xC0:
            case 0xE0:
                // These item numbers always return null, so the caller answers them with code
                // 0x31.
                return null;
            default:
                return ReadParameter(ParameterNames.NameFor33280, pid, 0);
        }
    }

    public RecordMessageHandler()
    {
    }

    private struct RecordEntry
    {
        /// <summary>
        /// Source ID whose static data is sliced.
        /// </summary>
        public ushort Key;
        /// <summary>
        /// Zero-based start, converted from the one-based position in the define request.
        /// </summary>
        public int Offset;
        public int Length;
    }
}
