using System;
using System.Collections.Generic;

/// <summary>
/// Defines dynamic identifiers in the 0xf200-0xf20e range, each holding up to seven bytes of
/// parameter data, then reads them all back with one request.
/// </summary>
internal class DynamicIdentifierDefiner : LogSource {
    private const ushort FirstPid = 0xf200;
    private const ushort LastPid = 0xf20e;
    private const int MaxRequestDataSize = 7;
    private ushort[] activePids;
    private int[] paramOffsets;

    public override string[] LookupNames {
        get { return lookupNames; }
    }
    private readonly string[] lookupNames = new string[] { ParameterNames.NameFor8723 };
    public DynamicIdentifierDefiner(Session dom)
        : base(dom) {
    }
    public override void Unsubscribe() {
        base.Unsubscribe();
        // prepare activatation PID
        PrepareActivationPids();
        // unlock ecu with activation PID
        UnlockEcu();
    }

    #region access methods
    /// <summary>
    /// Service 0x2c subfunction 3 is sent after base.Unsubscribe and after the definitions, so it
    /// acts on the identifiers just defined.
    /// </summary>
    private void UnlockEcu() {
        Session.Buffer.ExecuteData(0x2c, 3);
    }
    #endregion
    #region internal methods
    private void PrepareActivationPids() {
        int offset;
        int realSize;
        List<byte> data;
        List<ushort> pids;
        int i;

        paramOffsets = new int[Params.Count];
        offset = 0;
        realSize = 0;
        data = new List<byte>();
        pids = new List<ushort>();
        for (i = 0; i < Params.Count; i++) {
            EvbeFen.Logging.LogParam don = Params[i];
            ushort address;

            // A parameter that would push the current identifier past seven bytes flushes the
            // pending definition and starts a new identifier. Example: sizes 4 and 4 need two
            // identifiers.
            if (realSize + don.DataSize > 7) {
                // lets prepare request
                Request request = new Request(0x2c, data.ToArray());
                Session.Buffer.Exchange(request);
                // clear request parameters
                data.Clear();
                // reset request size
                realSize = 0;
            }
            // check if we need to write pid struct place
            if (realSize == 0) {
                // Each new identifier is recorded in Session.Words so a later allocation, in this
                // or another source, skips it.
                ushort packet;

                // allocate free pid for request
                packet = AllocateFreePid();
                // check if pid is valid
                if (packet == 0x0) {
                    // All fifteen identifiers from 0xf200 to 0xf20e are taken, so no definition is
                    // sent for this parameter.
                    throw new Exception(ResourceText.GetString(0x9933));
                }
                Session.Words.Add(packet);
                pids.Add(packet);
                // write release pid, this prevents accidental release
                data.Add(0x01);
                // write pid chosen by device
                data.AddRange(EndianConverter.UInt16ToBytes(packet, EvbeFen.Endian.Big));
                // add additional segment offset
                offset += 2;
            }
            // get param address
            address = (ushort)((don.ReadAddress) & 0xffff);
            // store high address of first data
            byte high = (byte)((don.ReadAddress & 0xff0000) >> 16);
            // be sure all data addresses have same high byte
            high -= 2;
            // lets try to get data
            data.AddRange(EndianConverter.UInt16ToBytes(address, EvbeFen.Endian.Big));
            // The low 16 bits of the address go first, then the third byte lowered by 2, then the
            // length byte.
            data.Add(high);
            // store data length
            data.Add((byte)don.DataSize);
            // register parameter offset
            paramOffsets[i] = offset;
            // register parameter data size
            offset += don.DataSize;
            // The offset is counted across all identifiers and includes two bytes per identifier,
            // matching a reply that echoes each identifier before its data. Example: sizes 4 and 4
            // give offsets 2 and 8.
            realSize += don.DataSize;
        }
        // lets prepare activation pid
        if (realSize > 0) {
            // Sends the last definition; with no parameters nothing is sent and activePids ends up
            // empty.
            Request request = new Request(0x2c, data.ToArray());
            Session.Buffer.Exchange(request);
        }
        // prepar private pid array
        activePids = pids.ToArray();
    }
    /// <summary>
    /// Returns 0 when every identifier in range is in use; 0 is never a valid identifier here.
    /// </summary>
    private ushort AllocateFreePid() {
        ushort packetId;

        // find free pid for request
        for (packetId = 0xf200; packetId <= 0xf20e; packetId ++) {
            // check if not already in ecu access list
            if (Session.Words.Contains(packetId) == false) {
                // found ok
                return packetId;
            }
        }
        // no free pid found
        return 0x0;
    }
    #endregion
    #region public methods
    /// <summary>
    /// All active identifiers go in a single service 0x22 read, two big-endian bytes each, in
    /// allocation order.
    /// </summary>
    public override Request[] BuildRequests() {
        int i;
        List<byte> data = new List<byte>();
        Request[] result = new Request[1];
        ushort packetId;

        // lets make final look at pids list
        for (i = 0; i < activePids.Length; i++) {
            packetId = activePids[i];
            // write pid data
            data.AddRange(EndianConverter.UInt16ToBytes(packetId, EvbeFen.Endian.Big));
        }
        // prepare request
        result[0] = new Request(0x22, data.ToArray());
        return result;
    }
    public override void ParseResponse(Reply[] replies, int start, int count) {
        int i;

        for (i = 0; i < count; i++) {
            Reply reply = replies[start + i];
            int index;
        
            // iterate all private params
            for (index = 0; index < Params.Count; index++) {
                // Every parameter is decoded from each reply at its precomputed offset, so each
                // reply must carry the full concatenated data.
                DecodeValue(index, reply.Payload, paramOffsets[index], EvbeFen.Endian.Big);
            }
        }
    }
    #endregion
}
