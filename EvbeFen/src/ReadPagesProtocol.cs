/*
 * Reads logging parameters from a device in one of two modes, chosen by localIdsDefined. Before
 * local ids are defined, BuildRequests sends one 0x22 request per parameter and ParseResponse
 * decodes each reply at payload offset 2. Unsubscribe sends a 0x2C clear request; when that does
 * not return Reg05, it defines chained local id records with further 0x2C requests and switches
 * modes. After that, a single 0x21 request for the last id returns every value. The offsets array,
 * rebuilt by BuildDirectRequests and DefineLocalIds, maps each parameter index to its value's
 * position in a reply payload, so it must be filled before ParseResponse runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvbeFen;
using EvbeFen.Logging;

class ReadPagesProtocol : LogSource
{
    const byte FirstLocalId = 0xE0;
    const byte LastLocalId = 0xEF;

    /// <summary>
    /// Counts entries per 0x2C record, including the chaining entry; reaching it sends the record
    /// and the next one takes a new id.
    /// </summary>
    const int MaxEntriesPerRequest = 10;
    /// <summary>
    /// Bounds the running payload offset, which spans all chained records rather than one record.
    /// </summary>
    const int MaxRecordLength = 63;

    bool localIdsDefined = false;
    byte lastLocalId;
    /// <summary>
    /// Holds the payload offset of each parameter's value, indexed like Params.
    /// </summary>
    int[] offsets;

    public override string[] LookupNames
    {
        get
        {
            return lookupNames;
        }
    }
    readonly string[] lookupNames = { ParameterNames.NameFor4610, ParameterNames.NameFor4611 };

    public ReadPagesProtocol(Session session) : base(session) { }


    public override void Unsubscribe()
    {
        base.Unsubscribe();
        // Local ids are defined, and the mode switched, only when the clear request does not
        // return Reg05.
        if (TryClearLocalIds())
        {
            DefineLocalIds();
            localIdsDefined = true;
        }
    }

    public override Request[] BuildRequests()
    {
        return localIdsDefined ? BuildLocalIdRequests() : BuildDirectRequests();
    }

    Request[] BuildLocalIdRequests()
    {
        // One request for the last id is enough because each record chains the one before it.
        var i = new Request[1];
        i[0] = new Request(0x21, new byte[] { lastLocalId });
        return i;
    }

    Request[] BuildDirectRequests()
    {
        var parameters = Params;
        offsets = new int[parameters.Count];
        Request[] requests = new Request[parameters.Count];

        int i;
        for (i = 0; i < parameters.Count; i++)
        {
            LogParam param = parameters[i];
            if (param.ReadMethod == ParameterNames.NameFor4610)
            {
                requests[i] = new Request(0x22, EndianConverter.UInt16ToBytes((ushort)param.ReadAddress, Endian.Big));
                offsets[i] = 2;
            }
            else
                throw new Exception("DoGetMultipleReadDTCs - unsupported read method");
        }

        return requests;
    }

    public override void ParseResponse(Reply[] replies, int start, int count)
    {
        if (localIdsDefined)
            ParseLocalIdReplies(replies, start, count);
        else
            ParseDirectReplies(replies, start, count);
    }

    void ParseLocalIdReplies(Reply[] replies, int start, int count)
    {
        for(int i = 0; i < count; i++)
        {
            var item = replies[start + i];

            var payload = item.Payload;

            // Decodes every parameter from each reply, at the offsets set by DefineLocalIds.
            for (int j = 0; j < Params.Count; j++)
            {
                DecodeValue(j, payload, offsets[j], Endian.Big);
            }
        }
    }

    void ParseDirectReplies(Reply[] replies, int start, int count)
    {
        for(int i = 0; i < count; i++)
        {
            var item = replies[start + i];

            var payload = item.Payload;

            // Reply start+i is decoded as parameter i, in the order BuildDirectRequests created
            // the requests.
            DecodeValue(i, payload, offsets[i], Endian.Big);
        }
    }

    bool TryClearLocalIds()
    {
        Reply reply;
        return Session.Buffer.SendAndReceive(new Request(0x2C, new byte[] { 0xe0, 0x04 }), out reply) != RegisterId.Reg05;
    }

    void DefineLocalIds()
    {
        offsets = new int[Params.Count];
        lastLocalId = 0;

        // Offsets start at 1 and keep counting across both read methods, so the 4611 values follow
        // the 4610 values in the last id's reply.
        int offset = 1;
        DefineLocalIdsFor(ParameterNames.NameFor4610, ref offset);
        DefineLocalIdsFor(ParameterNames.NameFor4611, ref offset);
    }

    void DefineLocalIdsFor(string readMethod, ref int offset)
    {
        //increment e0 one for each packet
        //can't really go above 239
        int stringInputIndex = 0;

        List<byte> record = new List<byte>();

        for (int paramCounter = 0; paramCounter < Params.Count; paramCounter++)
        {
            LogParam param = Params[paramCounter];

            if (param.ReadMethod != readMethod)
                continue;

            // An index of 0 means a new record is starting, so it takes a new id.
            if (stringInputIndex == 0)
            {
                var localId = NextFreeLocalId();
                if (localId == 0)
                    throw new Exception("Unable to generate new request to send - stopping");

                // Recording the id in Session.Bytes stops NextFreeLocalId from handing it out
                // again.
                Session.Bytes.Add(localId);
                byte previousLocalId = lastLocalId;
                lastLocalId = localId;
                record.Add(localId);
                // A record after the first id defined here first adds one entry that names the
                // previous id with length 1. This chains the records so the last id returns every
                // value defined so far.
                if (previousLocalId != 0)
                {
                    stringInputIndex++;
                    record.Add(1);
                    record.Add((byte)stringInputIndex);
                    record.Add(2);
                    record.Add(previousLocalId);
                    record.Add(1);
                }
            }

            stringInputIndex++;

            if (param.ReadMethod == ParameterNames.NameFor4610)
            {
                ushort addr = (ushort)(param.ReadAddress & 0xffff);

                // A 4610 entry is six bytes: 2, index, size, the 16-bit big-endian address, then
                // 1.
                record.Add(2);
                record.Add((byte)stringInputIndex);
                record.Add((byte)param.DataSize);
                record.AddRange(EndianConverter.UInt16ToBytes(addr, Endian.Big));
                record.Add(1);
            }
            else if (param.ReadMethod == ParameterNames.NameFor4611)
            {
                var addr = param.ReadAddress;

                // A 4611 entry is seven bytes: 3, index, size, then the 32-bit big-endian address.
                record.Add(3);
                record.Add((byte)stringInputIndex);
                record.Add((byte)param.DataSize);

                record.AddRange(EndianConverter.UInt32ToBytes(addr, Endian.Big));
            }

            // Example: two 4610 parameters of sizes 2 and 1 get offsets 1 and 3, leaving offset at
            // 4.
            offsets[paramCounter] = offset;

            offset += param.DataSize;

            if (offset > MaxRecordLength)
                throw new Exception("Logging string too long.");

            // After the tenth entry the record is sent; the next record's chain entry takes index
            // 1, so that record holds nine parameters.
            if (stringInputIndex == MaxEntriesPerRequest)
            {
                var item = new Request(0x2C, record.ToArray());

                Session.Buffer.Send(item);
                record.Clear();

                stringInputIndex = 0;
            }
        }

        // Sends the partial last record; a record flushed at exactly ten entries leaves the index
        // at 0, so nothing is sent here.
        if (stringInputIndex > 0)
        {
            var item = new Request(0x2C, record.ToArray());
            Session.Buffer.Send(item);
        }
    }

    byte NextFreeLocalId()
    {

        for (byte localId = 0xE0; localId <= 0xEF; localId++)
        {
            if (!Session.Bytes.Contains(localId))
                return localId;
        }

        // Returns 0 when all sixteen ids are taken, which DefineLocalIdsFor turns into an
        // exception.
        return 0;
    }
}
