/*
 * Groups logged parameters into slots of at most ten, defines each slot on the device, then reads
 * each slot with one request and decodes every parameter from that slot's reply. Unsubscribe must
 * run before BuildRequests or ParseResponse, because it fills slotIds, paramSlots and
 * paramOffsets. Slot ids are taken from F300 to F313 hex and recorded in Session.Words, so any id
 * already listed there is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeFen;
using EvbeFen.Logging;

internal abstract class EcuKeyLoader : LogSource
{
    private const ushort FirstSlotId = 0xF300;
    private const ushort LastSlotId = 0xF313;

    private const int MaxParamsPerSlot = 10;

    /// <summary>
    /// paramSlots[i] is the index of the slot carrying parameter i, and paramOffsets[i] is its byte
    /// offset within that slot's reply payload.
    /// </summary>
    private ushort[] slotIds;
    private int[] paramSlots;

    private int[] paramOffsets;

    protected abstract byte[] BuildKeyRequest(ushort slotId);
    protected abstract byte[] BuildParamRequest(LogParam param);

    protected EcuKeyLoader(Session session) : base(session)
    {
    }

    public override void Unsubscribe()
    {
        base.Unsubscribe();

        // Clearing runs only while the session is not enabled, and setting the flag afterwards
        // makes later calls skip it while the flag stays true.
        if (!Session.IsEnabled)
        {
            ClearSlots();

            Session.IsEnabled = true;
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

    public override void ParseResponse(Reply[] replies, int offset, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Reply reply = replies[offset + i];

            for (int j = 0; j < Params.Count; j++)
            {
                // Reply i matches slot index i because BuildRequests emits one request per slot in
                // slot order.
                if (paramSlots[j] == i)
                {
                    DecodeValue(j, reply.Payload, paramOffsets[j], Endian.Big);
                }
            }
        }
    }

    private void AllocateSlots()
    {
        List<ushort> slots = new List<ushort>();

        paramSlots = new int[Params.Count];
        paramOffsets = new int[Params.Count];

        int first = 0;
        int slotIndex = 0;
        int remaining = Params.Count;

        while (remaining > 0)
        {
            // For example, 23 parameters give slots of 10, 10 and 3.
            int count = Math.Min(remaining, MaxParamsPerSlot);

            ushort slotId = FindFreeSlot();

            // FindFreeSlot returns 0 once all twenty ids are in Session.Words.
            if (slotId == 0)
            {
                throw new Exception("EPPROM ID list is empty");
            }

            Request request = BuildSlotRequest(slotId, first, count, slotIndex);

            Session.Buffer.Exchange(request);

            slots.Add(slotId);

            first += count;
            slotIndex++;

            // Recording the id keeps FindFreeSlot from handing it out again.
            Session.Words.Add(slotId); // mark as added

            remaining -= count;
        }

        slotIds = slots.ToArray();
    }

    private Request BuildSlotRequest(ushort slotId, int first, int count, int slotIndex)
    {
        List<byte> bytes = new List<byte>(256);

        // Values start after the first two payload bytes, so sizes 2 and 4 give offsets 2 and 4.
        int offset = 2;

        bytes.AddRange(BuildKeyRequest(slotId));

        for (int i = first; i <= first + count - 1; i++)
        {
            LogParam param = Params[i];

            bytes.AddRange(BuildParamRequest(param));

            paramSlots[i] = slotIndex;
            paramOffsets[i] = offset;

            offset += param.DataSize;
        }

        return new Request(0x2C, bytes.ToArray());
    }

    private void ClearSlots()
    {
        const ushort upload_id = FirstSlotId;

        // Only F300 is cleared when the key provider uses a single slot; otherwise all twenty ids
        // are cleared.
        ushort last_id = Session.Frame.KeyProvider.UsesSingleSlot ? FirstSlotId : LastSlotId;

        for (ushort id=upload_id;id<=last_id;id++)
        {
            byte high = (byte)(id >> 8);
            byte low = (byte)id;

            Request request = new Request(0x2C, new byte[]{ 0x3, high, low });

            RegisterId result = Session.Buffer.SendAndReceive(request, out Reply reply);

            // Reg15 ends clearing early without error, and any result other than Reg00 throws.
            if (result == RegisterId.Reg15)
            {
                break;
            }

            if (result != RegisterId.Reg00)
            {
                throw ProtocolSession.CreateError(result);
            }
        }
    }

    private ushort FindFreeSlot()
    {
        for(ushort id = FirstSlotId; id <= LastSlotId; id++)
        {
            if (!Session.Words.Contains(id))
            {
                return id;
            }
        }

        return 0;
    }
}
