/// <summary>
/// Reads a table of address blocks from the session and uses it to decide which parameters can be
/// logged and where each value sits. Unsubscribe sends request 168, gathers the blocks from replies
/// and marks matching parameters. BuildRequests then makes one request 33 per distinct low address
/// byte. ParseResponse decodes each parameter big-endian from the reply for its request. The
/// per-parameter arrays link these steps, so Unsubscribe must run before BuildRequests, and
/// BuildRequests before ParseResponse.
/// </summary>
internal class FlashOperation : LogSource {
    private FlashOperation.AddressBlock[] blocks;
    private bool[] mapped;
    private int[] offsets;
    private int[] requestIndex;
    private int[] valueOffset;
    public override string[] LookupNames {
        get {
            return names;
        }
    }
    private readonly string[] names = new string[]{ParameterNames.NameFor16913};
    public FlashOperation(Session session) : base(session) {
    }
    public override void Unsubscribe() {
        base.Unsubscribe();
        // MapParams reads blocks, so LoadBlocks has to run first.
        LoadBlocks();
        MapParams();
    }
    public override Request[] BuildRequests() {
        System.Collections.Generic.List<Request> requests = new System.Collections.Generic.List<Request>();
        int index = 0;
        requestIndex = new int[Params.Count];
        valueOffset = new int[Params.Count];
        for (; index < Params.Count;) {
            if (mapped[index]) {
                EvbeFen.Logging.LogParam param = Params[index];
                byte address = (byte)(param.ReadAddress & 255u);
                // Parameters with the same low address byte share one request, so 0x020010 and
                // 0x030010 both use the request for 0x10 and differ only in their offsets.
                int offset = offsets[index], found = requests.FindIndex(delegate(Request request) {
                    return request.Data[0] == address;
                });
                if (found == -1) {
                    requestIndex[index] = requests.Count;
                    requests.Add(new Request((byte)33, new byte[]{address}));
                }
                else {
                    requestIndex[index] = found;
                }
                valueOffset[index] = offset;
            }
            else {
                // An index of -1 never equals a reply index, so ParseResponse skips unmapped
                // parameters.
                requestIndex[index] = -1;
            }
            index++;
        }
        return requests.ToArray();
    }
    public override void ParseResponse(Reply[] replies, int start, int count) {
        int paramIndex = 0;
        for (int replyIndex = 0; replyIndex < count; replyIndex++) {
            Reply reply = replies[start + replyIndex];
            for (paramIndex = 0; paramIndex < Params.Count; paramIndex++) {
                // replyIndex counts from start, so replies must come back in the order of the
                // array BuildRequests returned.
                if (requestIndex[paramIndex] != replyIndex) {
                    continue;
                }
                DecodeValue(paramIndex, reply.Payload, valueOffset[paramIndex], EvbeFen.Endian.Big);
            }
        }
    }
    private void ParseBlocks(Reply reply, System.Collections.Generic.List<FlashOperation.AddressBlock> result) {
        byte[] payload = reply.Payload;
        // The first payload byte is skipped; each block after it is an address byte, a length
        // byte, then that many data bytes.
        int position = 1;
        while (position < payload.Length) {
            byte address = payload[position];
            position++;
            byte length = payload[position];
            position++;
            byte[] data = ArrayExtensions.Slice<byte>(payload, position, length);
            position += length;
            result.Add(new FlashOperation.AddressBlock(address, data));
        }
    }
    private void LoadBlocks() {
        System.Collections.Generic.List<FlashOperation.AddressBlock> found = new System.Collections.Generic.List<FlashOperation.AddressBlock>();
        int timeout;
        // Blocks accumulate while replies keep arriving; the timeout is restored afterwards.
        Session.Buffer.Send(new Request((byte)168, new byte[]{1}));
        timeout = Session.Buffer.ReadTimeout;
        // The saved timeout is put back after the loop, and the loop ends at the first result
        // other than Reg00.
        Session.Buffer.ReadTimeout = 1000;
        while (Session.Buffer.ReceiveResponse(out Reply reply) == RegisterId.Reg00) {
            ParseBlocks(reply, found);
        }
        Session.Buffer.ReadTimeout = timeout;
        blocks = found.ToArray();
    }
    private void MapParams() {
        FlashOperation.AddressBlock[] all;
        mapped = new bool[Params.Count];
        offsets = new int[Params.Count];
        all = blocks;
        for (int blockIndex = 0; blockIndex < all.Length; blockIndex++) {
            FlashOperation.AddressBlock block = all[blockIndex];
            // The offset starts at 1 and moves on only for nonzero slots, so Data {0, 5, 7} maps
            // page 3 to offset 1 and page 4 to offset 2.
            byte offset = 1;
            for (int slot = 0; slot < block.Data.Length; slot++) {
                if (block.Data[slot] == 0) {
                    continue;
                }
                // Slot s stands for page 2 + s, and it is compared with bits 16–23 of the read
                // address.
                int page = 2 + slot;
                byte low, high;
                for (int paramIndex = 0; paramIndex < Params.Count; paramIndex++) {
                    EvbeFen.Logging.LogParam param = Params[paramIndex];
                    low = (byte)(param.ReadAddress & 255u);
                    high = (byte)((param.ReadAddress & 16711680u) >> 16);
                    if (block.AddressLow != low || page != high) {
                        continue;
                    }
                    // If a later block matches the same parameter, its offset replaces the earlier
                    // one.
                    mapped[paramIndex] = true;
                    offsets[paramIndex] = offset;
                }
                offset++;
            }
        }
    }
    /// <summary>
    /// Holds one parsed block: its address byte and its slot bytes, where a nonzero slot marks a
    /// page present in the reply.
    /// </summary>
    private struct AddressBlock {
        public byte AddressLow;
        public byte[] Data;
        public AddressBlock(byte addressLow, byte[] data) {
            AddressLow = addressLow;
            Data = data;
        }
    }
}
