/*
 * Builds command packets for a connected device and reads back its replies or queued frames. Each
 * request is a Packet2 that carries deviceHandle as Header, a Type of 2, 3 or 4, and a small byte
 * payload whose first byte selects the sub-command. Some requests wait for a reply value through
 * GetBooleanValue or GetByteValue. Others are only passed to EnqueuePacket. Incoming segments
 * collect in inboundQueue, and TryDequeueFrame drains it.
 */
using System;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
    public bool CheckStatus(int status)
    {
        // Payload layout is a zero sub-command byte followed by the status as a 32-bit value in
        // bytes 1 to 4.
        byte[] payload = new byte[5];
        payload[0] = 0;
        WriteUInt32(payload, 1, (uint)status);
        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 2, Payload = payload };
        // The inbound queue is emptied before the request, so TryDequeueFrame does not hand out
        // frames queued before this check.
        lock (this.inboundQueue) this.inboundQueue.Clear();
        bool result = GetBooleanValue(packet, DefaultTimeout);
        if (result) this.IsBusy = true;
        return result;
    }

    public void Start()
    {
        SendFrame(2, 1, this.deviceHandle);
        this.IsBusy = false;
    }

    public int SendFrames(Segment[] segments)
    {
        Packet2 packet = this.BuildPacket(segments);
        return GetByteValue(packet, DefaultTimeout);
    }

    public void ReceiveFrames(Segment[] segments)
    {
        Packet2 packet = this.BuildPacket(segments);
        EnqueuePacket(packet);
    }

    /// <summary>
    /// Packs at most ChunkSize segments; any segments past that are not included in this packet.
    /// The layout is BlockSize, then the count, then one 14-byte slot per segment: offset (4
    /// bytes), completion flag, payload length, then the payload bytes.
    /// </summary>
    private Packet2 BuildPacket(Segment[] segments)
    {
        int total = segments.Length;
        int count = Math.Min(total, ChunkSize);
        byte[] data = new byte[2 + 14 * count];
        data[0] = BlockSize;
        data[1] = (byte)count;
        // For example, with 3 segments the data array is 2 + 42 = 44 bytes, and the third slot
        // starts at index 2 + 28 = 30.
        for (int index = 0, position = 0; index < count; ++index, position += 14)
        {
            Segment segment = segments[index];
            WriteUInt32(data, 2 + position, segment.Offset);
            WriteByte(data, 6 + position, (byte)(segment.IsComplete ? 1 : 0));
            WriteByte(data, 7 + position, (byte)segment.Payload.Length);
            Array.Copy(segment.Payload, 0, data, 8 + position, segment.Payload.Length);
        }

        return new Packet2() { Header = deviceHandle, Type = 2, Payload = data };
    }

    /// <summary>
    /// Loops until a frame is available, checking the queue under its lock and then waiting on
    /// dataAvailable. Returns false only when a wait lasts longer than Timeout.
    /// </summary>
    public bool TryDequeueFrame(out Segment frame)
    {
        bool found;
        while (true)
        {
            lock (this.inboundQueue)
            {
                found = true;
                if (this.inboundQueue.Count > 0)
                {
                    frame = this.inboundQueue.Dequeue();
                    return found;
                }
            }

            // The wait happens outside the lock, so the code that fills the queue can take the
            // lock and signal in the meantime.
            if (!this.dataAvailable.WaitOne(this.Timeout)) { frame = default(Segment); return false; }
        }
    }

    public void ClearBuffers()
    {
        lock (this.inboundQueue) this.inboundQueue.Clear();
    }

    public bool TrySetRange(bool extended, uint start, uint end)
    {
        // TrySetRange and TryWriteRange both send code 3 and differ only in the second flag, while
        // TryReadRange and TryVerifyRange use code 4 in the same way.
        return SendRangeRequest(3, false, extended, start, end);
    }

    public bool TryWriteRange(bool extended, uint start, uint end)
    {
        return SendRangeRequest(3, true, extended, start, end);
    }

    public bool TryReadRange(bool extended, uint start, uint end)
    {
        return SendRangeRequest(4, false, extended, start, end);
    }

    public bool TryVerifyRange(bool extended, uint start, uint end)
    {
        return SendRangeRequest(4, true, extended, start, end);
    }

    public void Pause()
    {
        SendFrame(2, 2, this.deviceHandle);
    }

    public void Resume()
    {
        this.IsActive = false;
    }

    public bool IsTimerExpired(int timer)
    {
        byte[] payload = new byte[5];
        payload[0] = 0;
        WriteUInt32(payload, 1, (uint)timer);
        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 3, Payload = payload };
        bool result = GetBooleanValue(packet, DefaultTimeout);
        if (result) this.IsReady = true;
        return result;
    }

    public void StopTimer()
    {
        this.SendFrame(3, 1, this.deviceHandle);
        this.IsReady = false;
    }

    public void SetLogLevel(TransferOptions options)
    {
        // Bit 0 marks authenticated and bit 1 marks read-only, so when both are set flags is 3.
        byte flags = (byte)((options.IsAuthenticated ? 1 : 0) | (options.IsReadOnly ? 2 : 0));
        // The 13 bytes hold sub-command 2, the enabled byte, the flags, Timeout at 3 to 6,
        // Priority at 7, MaxSize at 8 to 11 and Retries at 12.
        byte[] payload = new byte[13];
        this.WriteByte(payload, 0, 2);
        this.WriteByte(payload, 1, (byte)(options.IsEnabled ? 1 : 0));
        this.WriteByte(payload, 2, flags);
        this.WriteUInt32(payload, 3, options.Timeout);
        this.WriteByte(payload, 7, options.Priority);
        this.WriteUInt32(payload, 8, options.MaxSize);
        this.WriteByte(payload, 12, options.Retries);
        this.EnqueuePacket(new Packet2() { Header = this.deviceHandle, Type = 3, Payload = payload });
    }

    public void SetChannel(int channel)
    {
        // Channels from 0 to 1000 inclusive are accepted, all of which fit the 16-bit field
        // written below.
        if ((channel < 0) || (channel > 1000))
            throw new ArgumentOutOfRangeException(ResourceText.GetString(19779));
        byte[] payload = new byte[3];
        payload[0] = 3;
        this.WriteUInt16(payload, 1, (ushort)channel);
        Packet2 packet = new Packet2() { Header = this.deviceHandle, Type = 3, Payload = payload };
        this.EnqueuePacket(packet);
    }

    public bool TryWriteBytes(byte[] data)
    {
        byte[] buffer = new byte[1 + data.Length];
        this.WriteByte(buffer, 0, BlockSize);
        Array.Copy(data, 0, buffer, 1, data.Length);
        Packet2 packet = new Packet2() { Header = this.deviceHandle, Type = 3, Payload = buffer };
        lock (this.sendQueue) this.sendQueue.Clear();
        // The wait is never under 2500; a BaudRate of 9600 gives 9600, and a BaudRate of 500 gives
        // 2500.
        var timeout = Math.Max(this.BaudRate, 2500);
        try
        {
            this.IsSending = true;
            var result = this.GetBooleanValue(packet, timeout);
            return result;
        }
        finally { this.IsSending = false; }
    }

    public int ReadByteCount(int count)
    {
        // Counts from 1 to 4095 are accepted, and the value is sent as a 16-bit field after
        // sub-command 4.
        if ((count < 1) || (count > 4095))
            throw new ArgumentOutOfRangeException(ResourceText.GetString(19774));
        byte[] payload = new byte[3];
        payload[0] = 4;
        this.WriteUInt16(payload, 1, (ushort)count);
        Packet2 packet = new Packet2() { Header = this.deviceHandle, Type = 3, Payload = payload };
        return GetByteValue(packet, DefaultTimeout);
    }

    public void ResetCounters()
    {
        this.SetFlagMode(FlagMode.Clear);
    }
}
