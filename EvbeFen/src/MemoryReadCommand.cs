/*
 * Reads logged parameters directly from memory by sending requests with command 0xA8. Each payload
 * is a 0x00 address-type byte followed by one three-byte big-endian address for every byte of
 * value wanted. AttachToConnection must run first, because it probes whether addresses above
 * 0xFFFF can be read and fills enabledParams, which BuildRequests and ParseResponses both index.
 * BuildRequests packs the enabled parameters into requests of at most MaxChunkSize addresses and
 * records which request carries each value and where it starts. ParseResponses uses those maps to
 * decode each value from responses given in the same order.
 */
using EvbeFen.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

class MemoryReadCommand : LogReaderBase
{
    /// <summary>
    /// Compared with chunk_cursor, which counts the addresses placed in the current request, one
    /// per value byte.
    /// </summary>
    const int MaxChunkSize = 43;

    /// <summary>
    /// Holds one flag per LogParams entry, at the same index. Disabled entries get no addresses in
    /// BuildRequests and are never decoded in ParseResponses.
    /// </summary>
    bool[] enabledParams;

    /// <summary>
    /// The number of requests the last BuildRequests call returned; ParseResponses demands exactly
    /// this many responses.
    /// </summary>
    int requestCount;
    /// <summary>
    /// For each LogParams entry, this gives the position of its request in the array BuildRequests
    /// returns, and dataOffset gives the byte in that response's data where its value begins.
    /// </summary>
    int[] requestIndex;
    int[] dataOffset;
    public override string[] AllowedReadMethods { get { return readMethods; } }
    readonly string[] readMethods = { ErrorMessages.Message16900 };
    public MemoryReadCommand(Message message) : base(message) { }
    public override void AttachToConnection()
    {
        base.AttachToConnection();

        // The probe runs after the base attach because it sends through Connection.Stream.
        DetermineReadableParams();
    }

    void DetermineReadableParams()
    {
        // if there are _any_ address over 0xFFFF, probe whether the unit can read them
        if (HasExtendedAddress(LogParams) == true)
        {
            Response f;
            // The probe is a one-address read of 0xFF0000 in the same packed form. Any result
            // other than FaultCode.None is taken to mean extended addresses cannot be read.
            FaultCode exresult = Connection.Stream.SendRequest(new Request(0xA8, new byte[] { 0x00, 0xff, 0x00, 0x00 }), out f);

            if (exresult == FaultCode.None)
            {
                EnableAllParams();
            }
            else
            {
                EnableShortAddressParams();
            }
        }
        else
        {
            EnableAllParams();
        }
    }


    void EnableAllParams()
    {
        enabledParams = new bool[LogParams.Count];

        for (var i = 0; i < LogParams.Count; i++)
            enabledParams[i] = true;
    }


    void EnableShortAddressParams()
    {
        enabledParams = new bool[LogParams.Count];

        for (var i = 0; i < LogParams.Count; i++)
            enabledParams[i] = !IsExtendedAddress(LogParams[i]);
    }

    public override Request[] BuildRequests()
    {
        var result = new List<Request>();

        var data = new List<byte>();

        requestIndex = new int[LogParams.Count];
        dataOffset = new int[LogParams.Count];

        data.Add(0x00); // address type == packed raw data

        var chunk_cursor = 0;
        var data_cursor = 0;
        var request_cursor = 0;

        for (var i = 0; i < LogParams.Count; i++)
        {
            if (!enabledParams[i])
                continue;

            var param = LogParams[i];

            // a parameter at an address that is already requested shares its data
            var existing = LogParams.FindIndex(0, i, p => p.ReadAddress == param.ReadAddress);
            if (existing != -1)
            {
                requestIndex[i] = requestIndex[existing];
                dataOffset[i] = dataOffset[existing];
                continue;
            }

            var size = param.DataSize;

            // Flush the current request before a value would overflow it. For example, with 40
            // addresses placed and a 4-byte value, 44 exceeds 43, so the 40 are sent and the value
            // starts a new request at offset 0. A full request carries 1 + 43 × 3 = 130 payload
            // bytes.
            if (chunk_cursor + size > MaxChunkSize)
            {
                var chunk = new Request(0xa8, data.ToArray());
                result.Add(chunk);
                request_cursor++;

                data.Clear();
                data.Add(0x00); // address type == packed raw data
                chunk_cursor = 0;
                data_cursor = 0;
            }

            var cursor = param.ReadAddress;

            for (var j = 0; j < size; j++)
            {
                // Only the low 24 bits of each address are sent, high byte first.
                data.Add((byte)(cursor >> 16));
                data.Add((byte)(cursor >> 8));
                data.Add((byte)(cursor));

                cursor++;
            }

            requestIndex[i] = request_cursor;
            dataOffset[i] = data_cursor;
            data_cursor += param.DataSize;

            chunk_cursor += size;
        }

        // If no parameter was enabled, no request is built and requestCount becomes 0, which
        // ParseResponses rejects.
        if (chunk_cursor != 0)
        {
            var ep = new Request(0xa8, data.ToArray());
            result.Add(ep);
        }

        requestCount = result.Count;
        return result.ToArray();
    }


    public override void ParseResponses(Response[] responses, int offset, int count)
    {
        if (responses == null)
            throw new System.ArgumentNullException(StringTable.GetString(0xF954));
        // The count must equal what the last BuildRequests call produced, and the responses
        // starting at responses[offset] must be in that same order.
        if (count == 0 || count != requestCount)
            throw new ArgumentException(StringTable.GetString(0xF988));

        for (var j = 0; j < count; j++)
        {
            var pack = responses[offset + j];

            var rom_data = pack.Data;

            for (var i = 0; i < LogParams.Count; i++)
            {
                if (!enabledParams[i])
                    continue;


                if (j == requestIndex[i])
                {
                    DecodeValues(i, rom_data, dataOffset[i], EvbeFen.Endian.Big);
                }
            }
        }
    }



    static bool HasExtendedAddress(IEnumerable<LogParam> parameters)
    {
        foreach (var param in parameters)
            if (IsExtendedAddress(param) == true)
                return true;

        return false;
    }

    static bool IsExtendedAddress(LogParam parameter)
    {
        return parameter.ReadAddress > 0xFFFF;
    }

}
