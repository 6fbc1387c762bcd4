using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// A reader that defines dynamic identifiers F300-F313 of at most ten parameters each, then reads
/// them (the twin of EcuKeyLoader); subclasses give the identifier and parameter parts of a definition.
/// </summary>
internal abstract class LogRequestBuilderBase : LogReaderBase
{
    private const ushort FirstSlotId = 0xF300;
    private const ushort LastSlotId = 0xF313;

    private const int MaxParamsPerSlot = 10;

    private ushort[] slotIds;
    private int[] paramSlots;

    private int[] paramOffsets;

    protected abstract byte[] GetAddressRequest(ushort slotId);
    protected abstract byte[] GetParamRequest(LogParam param);

    protected LogRequestBuilderBase(Message connection) : base(connection)
    {
    }

    public override void AttachToConnection()
    {
        base.AttachToConnection();

        // Slots are cleared only once while the session flag is off; allocation runs on every
        // call.
        if (!Connection.IsEnabled)
        {
            ClearSlots();

            Connection.IsEnabled = true;
        }

        AllocateSlots();
    }

    public override Request[] BuildRequests()
    {
        Request[] requests = new Request[slotIds.Length];

        for (int i = 0; i < slotIds.Length; i++)
        {
            ushort slotId = slotIds[i];

            requests[i] = new Request((byte)0x22, new[]{ (byte)(slotId>>8), (byte)slotId});
        }

        return requests;
    }

    public override void ParseResponses(Response[] replies, int offset, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Response reply = replies[offset + i];

            // Reply i belongs to slot index i, which relies on the replies arriving in the same
            // order BuildRequests produced them.
            for (int j = 0; j < LogParams.Count; j++)
            {
                if (paramSlots[j] == i)
                {
                    DecodeValues(j, reply.Data, paramOffsets[j], Endian.Big);
                }
            }
        }
    }

    /// <summary>
    /// Splits LogParams into definitions of at most 10 each, e.g. 23 params give three slots holding
    /// 10, 10 and 3, and records each param's slot index and payload offset.
    /// </summary>
    private void AllocateSlots()
    {
        List<ushort> slots = new List<ushort>();

        paramSlots = new int[LogParams.Count];
        paramOffsets = new int[LogParams.Count];

        int first = 0;
        int slotIndex = 0;
        int remaining = LogParams.Count;

        while (remaining > 0)
        {
            int count = Math.Min(remaining, MaxParamsPerSlot);

            // Slots already in Connection.Words are skipped, so the 20 ids F300–F313 cap one session
            // at 200 params.
            ushort slotId = FindFreeSlot();

            // Zero can never be a real slot id, so it marks that every id in the range is taken.
            if (slotId == 0)
            {
                throw new Exception("EPPROM ID list is empty");
            }

            Request request = BuildSlotRequest(slotId, first, count, slotIndex);

            Connection.Stream.Exchange(request);

            slots.Add(slotId);

            first += count;
            slotIndex++;

            // Recording the id here keeps the next FindFreeSlot call from handing out the same
            // slot again.
            Connection.Words.Add(slotId); // mark as added

            remaining -= count;
        }

        slotIds = slots.ToArray();
    }

    private Request BuildSlotRequest(ushort slotId, int first, int count, int slotIndex)
    {
        List<byte> bytes = new List<byte>(256);

        // The first value starts at payload byte 2, and later ones are packed by DataSize, e.g.
        // sizes 2, 1, 4 give offsets 2, 4, 5.
        int offset = 2;

        bytes.AddRange(GetAddressRequest(slotId));

        for (int i = first; i <= first + count - 1; i++)
        {
            LogParam param = LogParams[i];

            bytes.AddRange(GetParamRequest(param));

            paramSlots[i] = slotIndex;
            paramOffsets[i] = offset;

            offset += param.DataSize;
        }

        return new Request(0x2C, bytes.ToArray());
    }

    private void ClearSlots()
    {
        const ushort upload_id = FirstSlotId;

        // A single-slot key provider clears only the first id.
        ushort last_id = Connection.Header.Context.Enabled ? FirstSlotId : LastSlotId;

        for (ushort id=upload_id;id<=last_id;id++)
        {
            byte high = (byte)(id >> 8);
            byte low = (byte)id;

            Request request = new Request(0x2C, new byte[]{ 0x3, high, low });

            FaultCode result = Connection.Stream.TryExchange(request, out Response reply);

            // Reg15 ends clearing early without error; any other non-zero result aborts.
            if (result == FaultCode.Fault15)
            {
                break;
            }

            if (result != FaultCode.Fault0)
            {
                throw ProtocolHandler2.ToException(result);
            }
        }
    }

    private ushort FindFreeSlot()
    {
        for(ushort id = FirstSlotId; id <= LastSlotId; id++)
        {
            if (!Connection.Words.Contains(id))
            {
                return id;
            }
        }

        return 0;
    }
}
