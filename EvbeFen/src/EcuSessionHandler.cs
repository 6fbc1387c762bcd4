/*
 * Simulates a control module that answers diagnostic requests, choosing a handler by each
 * request's first byte and replying through SendPayload or SendCommand from the base class.
 * Clients can build dynamic identifiers, each a list of byte slices taken from standard
 * identifiers, and those definitions are kept in a dictionary. A start request launches a
 * background thread that reads the chosen dynamic identifiers every 20 ms and raises them as
 * 8-byte frames. The dictionary is shared by the request path and that thread, so it is locked.
 * Definitions must exist before transmission starts, because the start request rejects any
 * identifier that cannot be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using EvbeFen;

internal class EcuSessionHandler : MessageHandlerBase
{
    // Periodic transmission interval in milliseconds
    const int PollIntervalMs = 20;
    // Range of dynamically defined identifiers
    const ushort DynamicIdentifierFirst = 61952;
    const ushort DynamicIdentifierLast = 61967;
    // Alternating frame identifiers of the periodic transmission
    const uint PrimaryFrameId = 1696;
    const uint SecondaryFrameId = 1697;

    /// <summary>
    /// Numbers relative to DynamicIdentifierFirst, set by the start request and read afresh by the
    /// transmission thread on every cycle.
    /// </summary>
    byte[] scheduledIdentifiers = null;

    /// <summary>
    /// Non-null exactly while periodic transmission runs, so it also tells the start and stop
    /// requests whether a thread exists.
    /// </summary>
    System.Threading.Thread schedulerThread = null;
    /// <summary>
    /// Polled by the transmission loop at the top of each 20 ms cycle, so a stop only takes effect
    /// once the current cycle ends.
    /// </summary>
    bool stopRequested = false;

    /// <summary>
    /// Keyed by the full identifier value; the request handlers write it while the transmission
    /// thread reads it, so every access takes a lock on it.
    /// </summary>
    Dictionary<ushort, DataBlockEntry> dynamicDefinitions = new Dictionary<ushort, DataBlockEntry>();

    protected override EvbeFen.Endian ByteOrder => EvbeFen.Endian.Little;
    protected override uint ModuleId => 28763u;
    protected override string HardwareName => ResourceText.GetString(10809);
    protected override string SoftwareName => ResourceText.GetString(10802);

    protected override uint RegionStartAddress => 1646896u;

    protected override uint RegionEndAddress => 1683432u;

    protected override string DescriptionText => ResourceText.GetString(10779);
    #region OVERRIDE 
    /// <summary>
    /// Any first byte not listed here goes to the base class handler.
    /// </summary>
    public override void HandleRequest(byte[] data)
    {
        switch (data[0])
        {
            case 0x01:
                HandleCurrentData(data); break;
            case 0x09:
                SendNamedValue(data, ""); break;
            case 0x10:
                HandleSessionControl(data); break;
            case 0x14:
                HandleBlockRequest(data); break;
            case 0x19:
                HandleWriteFlags(data); break;
            case 0x1A:
                RejectService(data); break;
            case 0x22:
                HandleReadDataByIdentifier(data); break;
            case 0x2A:
                HandlePeriodicTransmission(data); break;
            case 0x2C:
                HandleDynamicDefinition(data); break;
            case 0x3E:
                SendEmpty(data); break;
            default: base.HandleRequest(data); break;
        }
    }
    #endregion
    #region SERVICES 
    private void HandleCurrentData(byte[] request)
    {
        // The 0xEC branch needs at least three bytes and always returns, so the switch below sees
        // only requests that do not use it.
        if (request.Length >= 3 && request[1] == 0xEC)
        {
            switch (request[2])
            {
                case 0x70:
                    {
                        HandleExtendedRequest(request);
                        return;
                    }
                case 0x3E:
                    {
                        byte[] b = new byte[4];
                        // The module id is written big-endian even though this module's ByteOrder
                        // is little-endian.
                        EndianConverter.WriteUInt32Alt(ModuleId, EvbeFen.Endian.Big, b, 0);
                        SendPayload(request, b);
                        return;
                    }
                case 0x3F:
                    {
                        byte[] b = new byte[16];
                        // The name is copied into a zeroed 16-byte buffer, so the bytes after it
                        // stay zero.
                        System.Text.Encoding.ASCII.GetBytes(ProtocolName, 0, ProtocolName.Length, b, 0);
                        SendPayload(request, b);
                        return;
                    }
                case 0x41:
                    {
                        byte[] b = new byte[16];
                        // Four big-endian 32-bit values fill the 16 bytes, at offsets 0, 4, 8 and
                        // 12.
                        EndianConverter.WriteUInt32Alt(32u, EvbeFen.Endian.Big, b, 0);
                        EndianConverter.WriteUInt32Alt(27u, EvbeFen.Endian.Big, b, 4);
                        EndianConverter.WriteUInt32Alt(3u, EvbeFen.Endian.Big, b, 8);
                        EndianConverter.WriteUInt32Alt(RegionEndAddress, EvbeFen.Endian.Big, b, 12);
                        SendPayload(request, b);
                        return;
                    }
                default:
                    {
                        SendCommand(request, 49);
                        return;
                    }
            }
        }

        switch (request[1])
        {
            case 0x00:
                {
                    byte[] ret = { 0x00, 0xBE, 0x3E, 0xA8, 0x13 };
                    SendPayload(request, ret);
                    return;
                }
            case 0x20:
                {
                    byte[] ret = { 0x20, 0xA0, 0x07, 0xB0, 0x11 };
                    SendPayload(request, ret);
                    return;
                }
            case 0x40:
                {
                    byte[] ret = { 0x40, 0xFE, 0xD0, 0x80, 0x00 };
                    SendPayload(request, ret);
                    return;
                }
            case 0x60:
            case 0x80:
            case 0xA0:
            case 0xC0:
            case 0xE0:
                {
                    // These values return without sending any reply.
                    return;
                }
        }

        // Any other value in byte 1 goes to HandleSubCommand.
        HandleSubCommand(request);
    }

    private void HandleExtendedRequest(byte[] request) 
    {
        // Drops the three bytes already matched (service byte, 0xEC, 0x70) and passes only the
        // remaining arguments to Dispatch.
        byte[] argument = ArrayExtensions.SkipFirst<byte>(request, 3);

        byte status = Dispatch(argument, out byte[] data);
        // A status of 0 sends Dispatch's data back; any other status is returned as the code
        // passed to SendCommand.
        if (status == 0)
        {
            SendPayload(request, data);
        }
        else
        {
            SendCommand(request, status);
        }
    }

    private void HandleSessionControl(byte[] request)
    {
        int rxLen = request.Length;
        // A length other than two gives code 19, and an unsupported session value gives code 18;
        // accepted values 1 and 3 are echoed back.
        if (rxLen != 2)
        {
            SendCommand(request, 19);
        }
        else
        {
            byte session = request[1];
            if (session == 1 || session == 3)
            {
                SendPayload(request, new byte[] { session });
            }
            else
            {
                SendCommand(request, 18);
            }
        }
    }

    private void RejectService(byte[] request)
    {
        SendCommand(request, 17);
    }

    private void HandleReadDataByIdentifier(byte[] request)
    {
        // The identifier is always read big-endian from bytes 1 and 2, and every positive reply
        // starts with those same two bytes before the data.
        ushort pid = EndianConverter.ReadUInt16(request, EvbeFen.Endian.Big, 1);

        switch (pid)
        {
            case 61713:
                {
                    byte[] str = System.Text.Encoding.ASCII.GetBytes(ResourceText.GetString(10767));
                    byte[] ret = new byte[sizeof(ushort) + str.Length];
                    EndianConverter.WriteUInt16(pid, EvbeFen.Endian.Big, ret, 0);
                    System.Array.Copy(str, 0, ret, 2, str.Length);
                    SendPayload(request, ret);
                    break;
                }
            case 61832:
                {
                    byte[] str = System.Text.Encoding.ASCII.GetBytes(ResourceText.GetString(11260));
                    byte[] ret = new byte[sizeof(ushort) + str.Length];
                    // Unlike the case above, the string is copied before the identifier is
                    // written, but both write different bytes, so the result is the same layout.
                    System.Array.Copy(str, 0, ret, 2, str.Length);
                    EndianConverter.WriteUInt16(pid, EvbeFen.Endian.Big, ret, 0);
                    SendPayload(request, ret);
                    break;
                }
            default:
                {
                    // Identifiers from 61952 to 61967 resolve through the dynamic definitions, and
                    // all others through the standard read; a null result gives code 49.
                    byte[] data = ReadIdentifier(pid);

                    if (data == null)
                    {
                        SendCommand(request, 49);
                    }
                    else
                    {
                        byte[] bytes = new byte[sizeof(ushort) + data.Length];
                        Array.Copy(data, 0, bytes, 2, data.Length);
                        EndianConverter.WriteUInt16(pid, EvbeFen.Endian.Big, bytes, 0);
                        SendPayload(request, bytes);
                    }
                    break;
                }
        }
    }
    #endregion
    #region DYNAMIC IDENTIFIERS 
    private void HandlePeriodicTransmission(byte[] request)
    {
        int len = request.Length;
        if (len >= 2)
        {
            switch (request[1])
            {
                case 0x03:
                    {
                        // Every byte after the sub-function is one identifier number, for example
                        // the bytes 0x2A 0x03 0x00 0x02 schedule numbers 0 and 2.
                        byte[] identifiers = ArrayExtensions.SkipFirst<byte>(request, 2);

                        // The checks run in order: empty list, then any identifier that is
                        // undefined or too long for a frame, then an already running thread.
                        if (identifiers.Length == 0)
                        {
                            SendCommand(request, 19);
                        }
                        else if (!identifiers.All(CanTransmit))
                        {
                            SendCommand(request, 49);
                        }
                        else if (schedulerThread != null)
                        {
                            SendCommand(request, 34);
                        }
                        else
                        {
                            // The list and the flag are set before Start so the new thread never
                            // sees the values of an earlier run.
                            scheduledIdentifiers = identifiers;
                            stopRequested = false;
                            schedulerThread = new System.Threading.Thread(new ThreadStart(RunPeriodicTransmission));
                            schedulerThread.Start();
                            SendPayload(request, new byte[0]);
                        }
                        break;
                    }
                case 0x04:
                    {
                        if (len != 2)
                        {
                            SendCommand(request, 19);
                        }
                        else if (schedulerThread == null)
                        {
                            SendCommand(request, 34);
                        }
                        else
                        {
                            stopRequested = true;
                            // Join blocks this request until the loop notices the flag, which is
                            // at most one more cycle of sleep and frame sending.
                            schedulerThread.Join();
                            schedulerThread = null;
                            SendPayload(request, new byte[0]);
                        }
                        break;
                    }
            }
        }
        else
        {
            SendCommand(request, 19);
        }
    }

    private void RunPeriodicTransmission()
    {
        uint frameId = PrimaryFrameId;
        // Advances by 20 on each cycle to match PollIntervalMs, and as a uint it wraps to 0 after
        // overflow.
        uint timestamp = 0;

        while (stopRequested == false)
        {
            Thread.Sleep(PollIntervalMs);

            timestamp += 20;
            UpdateSampling();

            // Taken into a local copy once per cycle, so the loop below works on one list for the
            // whole cycle.
            byte[] identifiers = scheduledIdentifiers;
            for (int idx = 0; idx < identifiers.Length; idx++)
            {
                byte number = identifiers[idx];
                // Number 3 gives 61952 + 3 = 61955.
                ushort _pid = (ushort)(DynamicIdentifierFirst + number);
                byte[] data = ReadDynamicIdentifier(_pid);
                // An identifier whose definition was removed after the start request, or which
                // grew past 7 bytes, is skipped on this cycle rather than ending the thread.
                if (data == null || data.Length > 7)
                {
                    continue;
                }

                // Byte 0 holds the identifier number and up to 7 data bytes follow; unused
                // trailing bytes stay zero.
                byte[] frame = new byte[8];
                frame[0] = number;
                data.CopyTo(frame, 1);

                // The timestamp travels as SegmentId and the frame id as Offset of the raised
                // segment.
                Segment packet = new Segment
                {
                    SegmentId = timestamp,
                    Offset = frameId,
                    Payload = frame
                };
                RaiseMessageReceived(packet);

                // The frame id alternates with every frame sent, not with every cycle, so with
                // three identifiers one cycle uses 1696, 1697, 1696 and the next cycle starts on
                // 1697.
                if (frameId != PrimaryFrameId)
                {
                    frameId = PrimaryFrameId;
                }
                else
                {
                    frameId = SecondaryFrameId;
                }
            }
        }
    }

    private bool CanTransmit(byte number)
    {
        byte[] data = ReadDynamicIdentifier((ushort)(DynamicIdentifierFirst + number));
        // Applies the same 7-byte limit as the transmission loop, so an identifier accepted here
        // fits into the 8-byte frame as long as its definition stays the same.
        return data != null && data.Length <= 7;
    }

    private void HandleDynamicDefinition(byte[] request)
    {
        int len = request.Length;
        if (len >= 4)
        {
            int cmd = request[1];
            // Bytes 2 and 3 hold the full identifier in big-endian order; no check limits it to
            // the dynamic range here.
            ushort pid = EndianConverter.ReadUInt16(request, EvbeFen.Endian.Big, 2);

            switch (cmd)
            {
                case 0x01:
                    {
                        int idx = 4;
                        List<SegmentInfo> fields = new List<SegmentInfo>();

                        // Each field takes four bytes: a big-endian source identifier, a 1-based
                        // start position and a length. For example, a 10-byte request has one
                        // field at bytes 4 to 7, then at index 8 the check 8 + 4 > 10 gives code
                        // 19 and nothing is stored.
                        while (idx < request.Length)
                        {
                            if (idx + 4 > request.Length)
                            {
                                SendCommand(request, 19);
                                return;
                            }
                            ushort source = EndianConverter.ReadUInt16(request, EvbeFen.Endian.Big, idx);
                            idx += 2;
                            byte position = request[idx++];
                            byte size = request[idx++];
                            fields.Add(new SegmentInfo { BlockId = source, StartOffset = position, Length = size });
                        }

                        // Defining an existing identifier again appends the new fields after the
                        // old ones. A new entry with a new array replaces the old one instead of
                        // changing it, so a reader holding the old entry still sees a complete
                        // list.
                        lock (dynamicDefinitions)
                        if (dynamicDefinitions.TryGetValue(pid, out DataBlockEntry info))
                        {
                            DataBlockEntry packet = new DataBlockEntry
                            {
                                Segments = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(info.Segments, fields))
                            };
                            dynamicDefinitions[pid] = packet;
                        }
                        else
                        {
                            var packet = new DataBlockEntry
                            {
                                Segments = fields.ToArray()
                            };
                            dynamicDefinitions.Add(pid, packet);
                        }

                        SendPayload(request, new byte[0]);
                        break;
                    }
                case 0x03:
                    {
                        if (request.Length == 4)
                        {
                            // Removing an identifier that was never defined still succeeds and
                            // sends the same reply.
                            lock (dynamicDefinitions) dynamicDefinitions.Remove(pid);
                            // Echoes bytes 1 to 3, the sub-function and both identifier bytes.
                            SendPayload(request, ArrayExtensions.Slice<byte>(request, 1, 3));
                        }
                        else
                        {
                            SendCommand(request, 18);
                        }
                        break;
                    }
                default:
                    {
                        SendCommand(request, 18);
                        break;
                    }
            }
        }
        else
        {
            SendCommand(request, 18);
        }
    }

    private byte[] ReadIdentifier(ushort identifier)
    {
        if (identifier >= DynamicIdentifierFirst && identifier <= DynamicIdentifierLast)
        {
            return ReadDynamicIdentifier(identifier);
        }

        return ReadStandardIdentifier(identifier);
    }

    private byte[] ReadDynamicIdentifier(ushort identifier)
    {
        // Only the dictionary lookup is locked; the segments are read afterwards outside the lock,
        // which works because stored entries are replaced and never changed in place.
        DataBlockEntry info;
        bool res;
        lock (dynamicDefinitions)
        {
            res = dynamicDefinitions.TryGetValue(identifier, out info);
        }
        if (res == false)
        {
            return null;
        }

        var fields = info.Segments;
        List<byte> pid = new List<byte>();

        for (int j = 0; j < fields.Length; j++)
        {
            // StartOffset is 1-based: a field with StartOffset 2 and Length 3 copies bytes 1, 2
            // and 3 of the source data.
            int start = fields[j].StartOffset - 1;
            int size = fields[j].Length;
            ushort offset = (ushort)fields[j].BlockId;

            byte[] data = ReadStandardIdentifier(offset);
            // A missing source or a slice that falls out of range adds Length zero bytes instead,
            // so the result length is always the sum of the field lengths. For example, Length 3
            // over 2 bytes of data gives three zeros.
            if (data == null || start < 0 || start >= data.Length || start + size > data.Length)
            {
                pid.AddRange(new byte[size]);
            }
            else
            {
                byte[] param = ArrayExtensions.Slice<byte>(data, start, size);
                pid.AddRange(param);
            }
        }
        return pid.ToArray();
    }

    private byte[] ReadStandardIdentifier(ushort identifier)
    {
        // Every non-dynamic identifier is read through BuildReadPayload with a fixed parameter
        // name and the value 3.
        return BuildReadPayload(ParameterNames.NameFor29440, identifier, 3);
    }
    #endregion
    #region DEFINES 
    /// <summary>
    /// A struct holding only an array reference; copying it out of the dictionary shares the same
    /// segment array.
    /// </summary>
    private struct DataBlockEntry
    {
        public SegmentInfo[] Segments;
    }
    private struct SegmentInfo
    {
        /// <summary>
        /// Stored as uint but cast to ushort when read, so only the low 16 bits choose the source
        /// identifier.
        /// </summary>
        public uint BlockId;
        public byte StartOffset;
        public byte Length;
    }
    #endregion
}
