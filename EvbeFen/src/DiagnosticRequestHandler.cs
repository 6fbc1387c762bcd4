/*
 * Emulates the device side of a diagnostic request exchange. ProcessRequest routes each request by
 * its first byte to a handler, which answers through SendPayload or refuses with a one-byte code
 * through SendCommand, and unknown first bytes go to the base class. Dynamic identifiers are built
 * from record lists kept in dynamicDefinitions, and each record cuts bytes out of a static
 * identifier's value. A periodic start request launches a thread that raises 8-byte frames every
 * 20 ms until a stop request sets stopPeriodic and joins it. Both sides share the dictionary, so
 * every access to it takes its lock.
 */
using System.Linq;

/// <summary>
/// Fills in the base protocol's device constants and handles the request kinds listed in
/// ProcessRequest itself, including dynamic identifier definitions and periodic streaming of them.
/// </summary>
internal class DiagnosticRequestHandler : EcuProtocol
{
    private const int PeriodicIntervalMs = 20;
    private const string PrimaryPartNumber = "FR3A-12B684-EA";
    private const string SecondaryPartNumber = "G1FA-14C204-CF";
    private const ushort FirstDynamicId = 61952;
    private const ushort LastDynamicId = 61967;
    /// <summary>
    /// One-byte periodic ids, each read as identifier 61952 + id. It is set before the thread
    /// starts, and the thread reads it again on every pass.
    /// </summary>
    private byte[] periodicIds;
    /// <summary>
    /// Non-null exactly while streaming runs. Start and stop requests test it to decide whether to
    /// answer 34.
    /// </summary>
    private System.Threading.Thread periodicThread;
    /// <summary>
    /// The loop checks this once per 20 ms pass, so a stop takes effect only after the current pass
    /// finishes.
    /// </summary>
    private bool stopPeriodic;
    /// <summary>
    /// Maps an identifier to its records. A define request appends to it and a clear request
    /// removes from it.
    /// </summary>
    private System.Collections.Generic.Dictionary<ushort, DiagnosticRequestHandler.DataRecordSet> dynamicDefinitions = new System.Collections.Generic.Dictionary<ushort, DiagnosticRequestHandler.DataRecordSet>();

    protected override EvbeFen.Endian ByteOrder
    {
        get { return EvbeFen.Endian.Little; }
    }

    protected override uint DeviceId
    {
        get { return 28763u; }
    }

    protected override string DeviceName
    {
        get { return StringTable.GetString(20699); }
    }

    protected override string DataFileName
    {
        get { return StringTable.GetString(20735); }
    }

    protected override uint BaseAddress
    {
        get { return 1646896u; }
    }

    protected override uint PageSize
    {
        get { return 1683432u; }
    }

    protected override string ParamFileName
    {
        get { return StringTable.GetString(22279); }
    }

    public override void ProcessRequest(byte[] request)
    {
        // Case 9 sends a named value with an empty name, 26 is always refused with 17, and 62 is
        // answered with an empty payload.
        switch (request[0])
        {
            case 9:
                SendNamedValue(request, "");
                break;
            case 16:
                HandleSessionControl(request);
                break;
            case 20:
                HandleBlockRequest(request);
                break;
            case 25:
                HandleWriteFlags(request);
                break;
            case 26:
                RejectRequest(request);
                break;
            case 34:
                HandleReadDataByIdentifier(request);
                break;
            case 42:
                HandlePeriodicRead(request);
                break;
            case 44:
                HandleDynamicDefinition(request);
                break;
            case 62:
                SendEmpty(request);
                break;
            case 1:
                HandleIdentificationRequest(request);
                break;
            default:
                base.ProcessRequest(request);
                break;
        }
    }

    private void HandleIdentificationRequest(byte[] request)
    {
        // The third byte selects the reply only when the second byte is 236 and there are at least
        // three bytes. Otherwise the second byte selects, so that branch needs a request of at
        // least two bytes.
        if (request.Length >= 3 && request[1] == 236)
        {
            byte subFunction = request[2];
            switch (subFunction)
            {
                case 62:
                    // DeviceId is written big-endian even though ByteOrder is little. For example,
                    // 28763 becomes the bytes 00 00 70 5B.
                    byte[] array = new byte[4];
                    EndianBitConverter.WriteUInt32(DeviceId, EvbeFen.Endian.Big, array, 0);
                    SendPayload(request, array);
                    break;
                case 63:
                    byte[] array2 = new byte[16];
                    // The ASCII name goes into a zero-filled 16-byte buffer. A name longer than 16
                    // characters makes GetBytes throw ArgumentException.
                    System.Text.Encoding.ASCII.GetBytes(ProtocolName, 0, ProtocolName.Length, array2, 0);
                    SendPayload(request, array2);
                    break;
                case 65:
                    byte[] array3 = new byte[16];
                    // The writes go to offsets 0, 8, 4 and 12, so the reply reads 32, then 27,
                    // then 3, then PageSize, each as a 4-byte big-endian value.
                    EndianBitConverter.WriteUInt32(32u, EvbeFen.Endian.Big, array3, 0);
                    EndianBitConverter.WriteUInt32(3u, EvbeFen.Endian.Big, array3, 8);
                    EndianBitConverter.WriteUInt32(27u, EvbeFen.Endian.Big, array3, 4);
                    EndianBitConverter.WriteUInt32(PageSize, EvbeFen.Endian.Big, array3, 12);
                    SendPayload(request, array3);
                    break;
                case 64:
                    // Selector 64 gets the same 49 refusal as any unlisted selector.
                    SendCommand(request, 49);
                    break;
                case 112:
                    // Selector 112 hands the bytes after the first three to Dispatch.
                    HandleForwardedRequest(request);
                    break;
                default:
                    SendCommand(request, 49);
                    break;
            }
        }
        else
        {
            byte b = request[1];
            switch (b)
            {
                case 0:
                    // Each fixed reply is five bytes and begins with its own selector value (0, 32
                    // or 64).
                    byte[] response = new byte[]
                    {
                        0,
                        190,
                        62,
                        168,
                        19
                    };
                    SendPayload(request, response);
                    break;
                case 32:
                    byte[] response2 = new byte[]
                    {
                        32,
                        160,
                        7,
                        176,
                        17
                    };
                    SendPayload(request, response2);
                    break;
                case 64:
                    byte[] response3 = new byte[]
                    {
                        64,
                        254,
                        208,
                        128,
                        0
                    };
                    SendPayload(request, response3);
                    break;
                // These selectors get no reply at all. Every other value goes to HandleSubCommand.
                case 96:
                case 128:
                case 160:
                case 192:
                case 224:
                    break;
                default:
                    HandleSubCommand(request);
                    break;
            }
        }
    }

    private void HandleForwardedRequest(byte[] request)
    {
        // Dispatch's return value chooses the answer: a non-zero result is sent back as the
        // refusal code, and zero sends its response bytes as the payload.
        byte[] array = ArrayExtensions.SkipFirst(request, 3);
        byte[] response;
        byte result = Dispatch(array, out response);
        if (result != 0)
        {
            SendCommand(request, result);
        }
        else
        {
            SendPayload(request, response);
        }
    }

    private void HandleSessionControl(byte[] request)
    {
        // A request must be exactly two bytes. Values 1 and 3 are echoed back as a one-byte
        // payload, and any other value is refused with 18.
        if (request.Length != 2)
        {
            SendCommand(request, 19);
        }
        else
        {
            byte b = request[1];
            switch (b)
            {
                case 1:
                    SendPayload(request, new byte[]
                    {
                        b
                    });
                    break;
                case 3:
                    SendPayload(request, new byte[]
                    {
                        b
                    });
                    break;
                default:
                    SendCommand(request, 18);
                    break;
            }
        }
    }

    private void RejectRequest(byte[] request)
    {
        SendCommand(request, 17);
    }

    private void HandleReadDataByIdentifier(byte[] request)
    {
        // The identifier comes from bytes 1 and 2, high byte first. For example, F1 11 gives
        // 61713. Every positive reply starts with these two bytes echoed back.
        ushort identifier = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, 1);
        if (identifier == 61713)
        {
            // Two identifiers are answered with ASCII text from the string table instead of
            // through ReadIdentifier.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(StringTable.GetString(22348));
            byte[] array = new byte[2 + bytes.Length];
            EndianBitConverter.WriteUInt16(identifier, EvbeFen.Endian.Big, array, 0);
            System.Array.Copy(bytes, 0, array, 2, bytes.Length);
            SendPayload(request, array);
        }
        else if (identifier == 61832)
        {
            byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(StringTable.GetString(22388));
            byte[] array2 = new byte[2 + bytes2.Length];
            EndianBitConverter.WriteUInt16(identifier, EvbeFen.Endian.Big, array2, 0);
            System.Array.Copy(bytes2, 0, array2, 2, bytes2.Length);
            SendPayload(request, array2);
        }
        else
        {
            // A null result means either an undefined dynamic identifier or a static read that
            // returned null, and both are refused with 49.
            byte[] array3 = this.ReadIdentifier(identifier);
            if (array3 != null)
            {
                byte[] array4 = new byte[2 + array3.Length];
                EndianBitConverter.WriteUInt16(identifier, EvbeFen.Endian.Big, array4, 0);
                System.Array.Copy(array3, 0, array4, 2, array3.Length);
                SendPayload(request, array4);
            }
            else
            {
                SendCommand(request, 49);
            }
        }
    }

    private void HandlePeriodicRead(byte[] request)
    {
        // Byte 1 chooses between start (3) and stop (4). Any other value falls out of the switch
        // without a reply.
        if (request.Length < 2)
        {
            SendCommand(request, 19);
        }
        else
        {
            byte b = request[1];
            switch (b)
            {
                case 3:
                    {
                        byte[] array = ArrayExtensions.SkipFirst(request, 2);
                        if (array.Length == 0)
                        {
                            SendCommand(request, 19);
                        }
                        else if (!array.All(b => this.ReadDynamicIdentifier((ushort)(61952 + b)) is byte[] value && value.Length <= 7))
                        {
                            SendCommand(request, 49);
                        }
                        else if (this.periodicThread != null)
                        {
                            SendCommand(request, 34);
                        }
                        else
                        {
                            // A start request is accepted only when no thread is running. A second
                            // start returns 34, and the running set of ids stays unchanged. An
                            // empty list of ids returns 19, and an id without a definition or with
                            // one longer than 7 bytes (a frame's room) returns 49.
                            this.periodicIds = array;
                            this.stopPeriodic = false;
                            this.periodicThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.RunPeriodicTransmission));
                            this.periodicThread.Start();
                            SendPayload(request, new byte[0]);
                        }
                        break;
                    }
                case 4:
                    // A stop request must be exactly two bytes, and it is refused with 34 when
                    // nothing is streaming.
                    if (request.Length != 2)
                    {
                        SendCommand(request, 19);
                    }
                    else if (this.periodicThread == null)
                    {
                        SendCommand(request, 34);
                    }
                    else
                    {
                        this.stopPeriodic = true;
                        // Join waits for the running pass to end, so the empty reply is sent only
                        // after the last frame.
                        this.periodicThread.Join();
                        this.periodicThread = null;
                        SendPayload(request, new byte[0]);
                    }
                    break;
            }
        }
    }

    private void RunPeriodicTransmission()
    {
        // num is the frame offset. It alternates 1696, 1697 from frame to frame and carries over
        // between passes, so with an odd number of ids a given id switches offset on each pass.
        // num2 adds 20 per pass, which gives 20, 40, 60… as nominal elapsed milliseconds rather
        // than measured time.
        uint num = 1696u;
        uint num2 = 0u;
        while (!this.stopPeriodic)
        {
            System.Threading.Thread.Sleep(20);
            num2 += 20u;
            // Sampling is refreshed once per pass, before any id is read, so all frames in a pass
            // see the same refresh.
            UpdateSampling();
            // A local reference keeps the whole pass on one id array.
            byte[] array = this.periodicIds;
            for (int i = 0; i < array.Length; i++)
            {
                byte b = array[i];
                ushort identifier = (ushort)(61952 + b);
                byte[] array2 = this.ReadDynamicIdentifier(identifier);
                if (array2 == null)
                {
                    throw new System.Exception(string.Format(StringTable.GetString(22434), identifier));
                }
                // Each frame is 8 bytes: the one-byte periodic id followed by at most 7 data
                // bytes. A longer composite value cannot fit into a frame, and an undefined one
                // throws. The start request refuses both, so they are met here only when a
                // definition changes while streaming, and nothing here catches the exception.
                if (array2.Length > 7)
                {
                    throw new System.Exception(string.Format(StringTable.GetString(22467), array2.Length, identifier));
                }
                // Unused trailing bytes stay zero. For example, a 3-byte value gives id, three
                // data bytes, then four zeros.
                byte[] payload = new byte[8];
                payload[0] = b;
                array2.CopyTo(payload, 1);
                PacketHeader data = default(PacketHeader);
                data.Offset = num;
                data.Payload = payload;
                data.Id = num2;
                RaiseMessageReceived(data);
                if (num == 1696u)
                {
                    num = 1697u;
                }
                else
                {
                    num = 1696u;
                }
            }
        }
    }

    private void HandleDynamicDefinition(byte[] request)
    {
        // Requests shorter than three bytes are refused with 18. Byte 1 is the sub-function and
        // bytes 2–3 are the big-endian target identifier.
        if (request.Length < 3)
        {
            SendCommand(request, 18);
        }
        else
        {
            byte b = request[1];
            ushort identifier = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, 2);
            switch (b)
            {
                case 3:
                    // A clear request must be exactly four bytes. Removing an identifier that is
                    // absent still succeeds, and the reply echoes the sub-function and the
                    // identifier (bytes 1–3).
                    if (request.Length == 4)
                    {
                        lock (this.dynamicDefinitions)
                        {
                            this.dynamicDefinitions.Remove(identifier);
                        }
                        SendPayload(request, ArrayExtensions.Slice(request, 1, 3));
                    }
                    else
                    {
                        SendCommand(request, 18);
                    }
                    break;
                case 1:
                    {
                        System.Collections.Generic.List<DiagnosticRequestHandler.DataRecord> list = new System.Collections.Generic.List<DiagnosticRequestHandler.DataRecord>();
                        // Records are 4 bytes each, starting at offset 4: a big-endian source id,
                        // a 1-based start index and a byte count. For example, F1 90 02 03 takes 3
                        // bytes starting at the 2nd byte of 61840. A trailing partial record reads
                        // past the end and throws IndexOutOfRangeException. A bare 4-byte request
                        // stores an entry with no records, whose value is empty.
                        int num = 4;
                        while (num < request.Length)
                        {
                            ushort sourceId = EndianBitConverter.ToUInt16(request, EvbeFen.Endian.Big, num);
                            num += 2;
                            byte startIndex = request[num++];
                            byte byteCount = request[num++];
                            list.Add(new DiagnosticRequestHandler.DataRecord
                            {
                                SourceId = sourceId,
                                StartIndex = startIndex,
                                ByteCount = byteCount
                            });
                        }
                        DiagnosticRequestHandler.DataRecordSet value;
                        // The periodic transmission thread reads the definitions, so every use
                        // of the dictionary holds its lock.
                        lock (this.dynamicDefinitions)
                        {
                            // Defining an existing identifier again appends the new records rather
                            // than replacing the old ones.
                            if (!this.dynamicDefinitions.TryGetValue(identifier, out value))
                            {
                                this.dynamicDefinitions.Add(identifier, new DiagnosticRequestHandler.DataRecordSet
                                {
                                    Records = list.ToArray()
                                });
                            }
                            else
                            {
                                value.Records = value.Records.Concat(list).ToArray();
                                // DataRecordSet is a struct, so value is a copy, and the new
                                // records take effect only when it is stored back.
                                this.dynamicDefinitions[identifier] = value;
                            }
                        }
                        SendPayload(request, new byte[0]);
                        break;
                    }
                default:
                    // Sub-functions other than 1 and 3 are refused with 18.
                    SendCommand(request, 18);
                    break;
            }
        }
    }

    private byte[] ReadIdentifier(ushort identifier)
    {
        byte[] result;
        // Only 61952 through 61967 take the dynamic path. A definition stored under any other
        // identifier can be streamed but is read here as a static identifier.
        if (identifier >= 61952 && identifier <= 61967)
        {
            result = this.ReadDynamicIdentifier(identifier);
        }
        else
        {
            result = this.ReadStaticIdentifier(identifier);
        }
        return result;
    }

    private byte[] ReadDynamicIdentifier(ushort identifier)
    {
        DiagnosticRequestHandler.DataRecordSet recordSet;
        // Only the lookup is locked. A define request assigns a new array rather than changing the
        // old one, so the Records array read below is not altered afterwards.
        lock (this.dynamicDefinitions)
        {
            if (!this.dynamicDefinitions.TryGetValue(identifier, out recordSet))
            {
                return null;
            }
        }
        System.Collections.Generic.List<byte> list = new System.Collections.Generic.List<byte>();
        DiagnosticRequestHandler.DataRecord[] records = recordSet.Records;
        for (int i = 0; i < records.Length; i++)
        {
            DiagnosticRequestHandler.DataRecord record = records[i];
            // StartIndex is 1-based, so 0 turns into -1 and falls into the zero-fill branch.
            int num = record.StartIndex - 1;
            byte byteCount = record.ByteCount;
            // Sources are always read through the static path.
            byte[] array = this.ReadStaticIdentifier((ushort)record.SourceId);
            if (array == null)
            {
                list.AddRange(new byte[(int)byteCount]);
            }
            else
            {
                // Every record adds exactly ByteCount bytes, with zeros standing in for a missing
                // or out-of-range source. For example, a 5-byte source with start 4 and count 3
                // gives num 3 and 3 + 3 = 6 > 5, so three zeros are added. The total length is
                // therefore the sum of all counts.
                if (num < 0 || num >= array.Length || num + byteCount > array.Length)
                {
                    list.AddRange(new byte[(int)byteCount]);
                }
                else
                {
                    byte[] slice = ArrayExtensions.Slice(array, num, (int)byteCount);
                    list.AddRange(slice);
                }
            }
        }
        return list.ToArray();
    }

    private byte[] ReadStaticIdentifier(ushort identifier)
    {
        // Every non-dynamic read, and every record source, goes through BuildReadPayload with the
        // same fixed arguments.
        byte[] result = this.BuildReadPayload(ErrorMessages.Message29440, identifier, 3);
        return result;
    }

    /// <summary>
    /// Wraps the record array in a value type, so code that reads it from the dictionary gets a
    /// copy.
    /// </summary>
    private struct DataRecordSet
    {
        public DiagnosticRequestHandler.DataRecord[] Records;
    }

    /// <summary>
    /// One slice of a source identifier's value: StartIndex is 1-based and ByteCount sets how many
    /// bytes the slice adds.
    /// </summary>
    private struct DataRecord
    {
        public uint SourceId;
        public byte StartIndex;
        public byte ByteCount;
    }
}
