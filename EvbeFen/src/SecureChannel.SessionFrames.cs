/*
 * Dispatches incoming frames by their first payload byte and builds outbound command frames.
 * Marker 16 carries data: the bytes after the marker are raised as an event, then stored in the
 * shared chunk list while buffering is on, or queued with a signal set otherwise. Status frames
 * drive buffering: 4 turns it on, 5 closes a buffered frame with an id, and 6 closes it with a
 * status level and turns buffering off. CompleteBufferedFrame keeps the chunks only when their
 * count equals expectedLength. The helpers at the end send one-byte commands and strip the marker
 * byte from replies.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal partial class SecureChannel : IEcuSession, IDataChannel
{
    private void OnDataFrame(Frame frame)
    {
        // The first byte selects the frame type: 16 carries data, and 32 with exactly two bytes
        // carries a flag.
        byte b = frame.Payload[0];
        if (b == 16)
        {
            if (frame.Payload.Length <= 1)
            {
                return;
            }
            // Strips the marker, so payload [16, 0x0A, 0x0B] yields the chunk [0x0A, 0x0B].
            byte[] array = new byte[frame.Payload.Length - 1];
            Array.Copy(frame.Payload, 1, array, 0, array.Length);
            // The event fires before the buffering check, so subscribers see every chunk in both
            // modes.
            this.ChunkReceived?.Invoke(this, array);
            if (this.isBuffering)
            {
                // While buffering, a chunk whose first byte is 127 is still reported through
                // ChunkReceived but is not added to the buffer.
                if (array.Length < 1 || array[0] == 127)
                {
                    return;
                }
                List<byte[]> obj = this.receivedChunks;
                lock (obj)
                {
                    this.receivedChunks.Add(array);
                    return;
                }
            }
            // Outside buffering, the chunk is queued and ackSignal is set to wake a waiting
            // reader.
            lock (this.inboundQueue)
            {
                this.inboundQueue.Enqueue(array);
                this.ackSignal.Set();
                return;
            }
        }
        if (b == 32 && frame.Payload.Length == 2)
        {
            // Opened is raised only for a nonzero flag byte while a handshake is in progress.
            bool flag = this.ReadByte(frame.Payload, 1) != 0;
            if (flag && this.isHandshaking)
            {
                this.Opened?.Invoke(this, null);
            }
        }
    }

    private void OnEventFrame(Frame frame)
    {
        byte b = frame.Payload[0];
        if (b == 16)
        {
            if (frame.Payload.Length <= 1)
            {
                return;
            }
            byte[] array = new byte[frame.Payload.Length - 1];
            Array.Copy(frame.Payload, 1, array, 0, array.Length);
            this.FragmentReceived?.Invoke(this, array);
            // Unlike data frames, event chunks are buffered with no check on their first byte.
            if (this.isBuffering)
            {
                List<byte[]> obj = this.receivedChunks;
                lock (obj)
                {
                    this.receivedChunks.Add(array);
                    return;
                }
            }
            lock (this.eventQueue)
            {
                this.eventQueue.Enqueue(array);
                this.eventArrived.Set();
            }
            return;
        }
        // Marker 17 clears IsClosing before raising Ended.
        if (b == 17)
        {
            this.IsClosing = false;
            this.Ended?.Invoke(this, null);
            return;
        }
        // Marker 32 or 33 with a nonzero flag raises Stopped, but only while a reply is awaited.
        if ((b == 32 || b == 33) && frame.Payload.Length == 2)
        {
            bool flag = this.ReadByte(frame.Payload, 1) != 0;
            if (flag && this.isAwaitingReply)
            {
                this.Stopped?.Invoke(this, null);
            }
        }
    }

    private void OnRequestFrame(Frame frame)
    {
        byte b = frame.Payload[0];
        // A request needs marker 16 and at least four bytes. The header reads bytes 1..3 and the
        // payload starts at offset 4, so a shorter payload is ignored.
        if (b != 16 || frame.Payload.Length < 4)
        {
            return;
        }
        // Example: payload [16, 2, 1, 0, 9, 9] gives Kind 2, Version 1, Flags 0 and Payload [9,
        // 9].
        Packet header = default(Packet);
        header.Kind = (ChannelKind)this.ReadByte(frame.Payload, 1);
        header.Version = this.ReadByte(frame.Payload, 2);
        header.Flags = this.ReadByte(frame.Payload, 3);
        header.Payload = new byte[frame.Payload.Length - 4];
        Array.Copy(frame.Payload, 4, header.Payload, 0, header.Payload.Length);
        this.RequestReceived?.Invoke(this, header);
        // In buffered mode only the body is kept, so Kind, Version and Flags are not stored in the
        // chunk list.
        if (this.isBuffering)
        {
            List<byte[]> obj = this.receivedChunks;
            lock (obj)
            {
                this.receivedChunks.Add(header.Payload);
                return;
            }
        }
        lock (this.incomingPackets)
        {
            this.incomingPackets.Enqueue(header);
            this.dataSignal.Set();
        }
    }

    private void OnStatusFrame(Frame frame)
    {
        switch (frame.Payload[0])
        {
        default:
            return;
        // Command 4 starts buffering and sets ackSignal2 to release the waiting side.
        case 4:
            this.isBuffering = true;
            this.ackSignal2.Set();
            return;
        case 5:
            // Command 5 needs the command byte plus a 4-byte id, so exactly five bytes.
            if (frame.Payload.Length == 5)
            {
                uint value = this.ReadUInt32(frame.Payload, 1);
                this.CompleteBufferedFrame(value);
            }
            return;
        // Command 6 needs a sixth byte for the status level and then falls through to the code
        // after the switch.
        case 6:
            if (frame.Payload.Length != 6)
            {
                return;
            }
            break;
        }
        uint num = this.ReadUInt32(frame.Payload, 1);
        StatusLevel status = (StatusLevel)this.ReadByte(frame.Payload, 5);
        // A zero status completes the buffered frame; any other status discards the collected
        // chunks.
        if (status == default(StatusLevel))
        {
            this.CompleteBufferedFrame(num);
        }
        else
        {
            lock (this.receivedChunks)
            {
                this.receivedChunks.Clear();
            }
        }
        // Buffering is turned off only after CompleteBufferedFrame, which returns early when
        // isBuffering is false.
        this.isBuffering = false;
        this.connectionInfo = status;
        this.disposeSignal.Set();
        this.StatusChanged?.Invoke(this, this.connectionInfo);
    }

    private void CompleteBufferedFrame(uint id)
    {
        if (!this.isBuffering)
        {
            return;
        }
        FrameData frameData = null;
        List<byte[]> obj = this.receivedChunks;
        lock (obj)
        {
            // A chunk count that differs from expectedLength drops the whole frame, and the list
            // is cleared in both cases.
            if (this.receivedChunks.Count == this.expectedLength)
            {
                frameData = new FrameData(id, this.receivedChunks.ToArray());
            }
            this.receivedChunks.Clear();
        }
        if (frameData == null)
        {
            return;
        }
        Queue<FrameData> queue = this.frameQueue;
        lock (queue)
        {
            // closeSignal wakes a consumer waiting on frameQueue.
            this.frameQueue.Enqueue(frameData);
            this.closeSignal.Set();
        }
    }

    private Frame CreateFrame(byte kind, byte command, ToggleState state)
    {
        return new Frame
        {
            Payload = new byte[1] { command },
            Kind = kind,
            Metadata = state
        };
    }

    /// <summary>
    /// Layout: byte 0 is the command and bytes 1 to 4 hold the value, five bytes in all.
    /// </summary>
    private Frame CreateFrameWithValue(byte kind, byte command, uint value, ToggleState state)
    {
        byte[] array = new byte[5];
        this.WriteByte(array, 0, command);
        this.WriteUInt32(array, 1, value);
        return new Frame
        {
            Kind = kind,
            Metadata = state,
            Payload = array
        };
    }

    private void SendCommand(byte kind, byte command, ToggleState state)
    {
        this.knrtinbrerzl(this.CreateFrame(kind, command, state));
    }

    private byte[] ReadPayload(byte kind, byte command, int timeout, ToggleState state)
    {
        Frame request = this.CreateFrame(kind, command, state);
        Frame response = this.ExpectEntry(request, timeout);
        // The reply's first byte is dropped, so a reply [16, 65, 66] returns [65, 66].
        byte[] array = new byte[response.Payload.Length - 1];
        Array.Copy(response.Payload, 1, array, 0, array.Length);
        return array;
    }

    private string ReadString(byte kind, byte command, int timeout, ToggleState state)
    {
        byte[] bytes = this.ReadPayload(kind, command, timeout, state);
        // The reply body is decoded as UTF-8.
        return Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// These typed readers build a one-byte command frame and pass it to the overload of the same
    /// name that takes a request frame.
    /// </summary>
    private byte ReadByteValue(byte kind, byte command, int timeout, ToggleState state)
    {
        Frame request = this.CreateFrame(kind, command, state);
        return this.ReadByteValue(request, timeout);
    }

    private bool ReadBoolValue(byte kind, byte command, int timeout, ToggleState state)
    {
        Frame request = this.CreateFrame(kind, command, state);
        return this.ReadBoolValue(request, timeout);
    }

    private sbyte ReadSByteValue(byte kind, byte command, int timeout, ToggleState state)
    {
        Frame request = this.CreateFrame(kind, command, state);
        return this.ReadSByteValue(request, timeout);
    }

    private uint ReadUIntValue(byte kind, byte command, int timeout, ToggleState state)
    {
        Frame request = this.CreateFrame(kind, command, state);
        return this.ReadUIntValue(request, timeout);
    }
}
