/*
 * Sorts incoming frames by their first payload byte. Each body goes either to an event and a
 * waiting queue with its signal, or, while batch mode is on, to a shared list that is later
 * assembled into one item. Three receivers handle data frames (kind 16) and acknowledgement
 * frames. ExecuteCommand turns batch mode on with command 4, flushes the list with commands 5 and
 * 6, and turns batch mode off with command 6. Each queue is filled and signalled inside the same
 * lock. The lower helpers build one-byte or five-byte command frames and remove the first byte of
 * a reply.
 */
using System;
using System.Text;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
    /// <summary>
    /// 接收資料訊框與確認訊框
    /// </summary>
    private void RouteInboundFrame(Packet2 frame)
    {
        // The first payload byte selects the frame kind: 16 carries data and BlockSize marks an
        // acknowledgement.
        var kind = frame.Payload[0];

        if (kind == 16)
        {
            if (frame.Payload.Length <= 1)
            {
                return;
            }

            // The kind byte is removed, so a 5-byte payload gives a 4-byte body.
            var packageLength = frame.Payload.Length - 1;
            var packageBody = new byte[packageLength];
            Array.Copy(frame.Payload, 1, packageBody, 0, packageLength);

            // The event fires before routing, in both batch and normal mode.
            DataReceived2?.Invoke(this, packageBody);

            // In batch mode the body waits in inboundFrames for FlushPendingBatch instead of
            // reaching readers of sendQueue.
            if (batchMode)
            {
                lock (inboundFrames)
                    inboundFrames.Add(packageBody);
                return;
            }

            lock (sendQueue)
            {
                sendQueue.Enqueue(packageBody);
                outgoingSignal.Set();
            }
            return;
        }

        if (kind != BlockSize)
        {
            return;
        }

        // An acknowledgement counts only when it is exactly two bytes, its second byte is nonzero
        // and a send is in progress; otherwise it is dropped without notice.
        if (frame.Payload.Length != 2)
        {
            return;
        }

        if (ReadByte(frame.Payload, 1) == 0)
        {
            return;
        }

        if (!IsSending)
        {
            return;
        }

        Acknowledged?.Invoke(this, null);
    }

    /// <summary>
    /// 接收區塊訊框、結束訊框與確認訊框
    /// </summary>
    private void RouteAckFrame(Packet2 frame)
    {
        var kind = frame.Payload[0];

        if (kind == 16)
        {
            if (frame.Payload.Length <= 1)
            {
                return;
            }

            var packageLength = frame.Payload.Length - 1;
            var packageBody = new byte[packageLength];
            Array.Copy(frame.Payload, 1, packageBody, 0, packageLength);

            ChunkReceived?.Invoke(this, packageBody);

            if (batchMode)
            {
                lock (inboundFrames)
                    inboundFrames.Add(packageBody);
                return;
            }

            lock (inboundPackets)
            {
                inboundPackets.Enqueue(packageBody);
                handshakeDone.Set();
            }
            return;
        }

        // Kind 17 clears IsSecured and raises Finished whatever its length.
        if (kind == 17)
        {
            IsSecured = false;
            Finished?.Invoke(this, null);
            return;
        }

        // The unsigned cast accepts only BlockSize and BlockSize + 1. A kind below BlockSize wraps
        // to a large value and is rejected.
        if ((uint)(kind - BlockSize) > 1u)
        {
            return;
        }

        if (frame.Payload.Length != 2)
        {
            return;
        }

        if (ReadByte(frame.Payload, 1) == 0)
        {
            return;
        }

        // Ready is raised only while isClosing is set.
        if (!isClosing)
        {
            return;
        }

        Ready?.Invoke(this, null);
    }

    /// <summary>
    /// 接收命令回應
    /// </summary>
    private void ProcessResponseFrame(Packet2 frame)
    {
        if (frame.Payload[0] != 16)
        {
            return;
        }

        // A response needs the kind byte plus mode, flags and version bytes. A 4-byte frame
        // therefore yields an empty payload.
        if (frame.Payload.Length < 4)
        {
            return;
        }

        var response = default(Packet);
        response.Kind = (TransferMode)ReadByte(frame.Payload, 1);
        response.Flags = ReadByte(frame.Payload, 2);
        response.Version = ReadByte(frame.Payload, 3);
        response.Payload = new byte[frame.Payload.Length - 4];
        Array.Copy(frame.Payload, 4, response.Payload, 0, response.Payload.Length);

        ResponseReceived?.Invoke(this, response);

        if (batchMode)
        {
            // In batch mode only the payload is kept, and the mode, flags and version are dropped.
            lock (inboundFrames)
                inboundFrames.Add(response.Payload);
            return;
        }

        lock (pendingRequests)
        {
            pendingRequests.Enqueue(response);
            ackSignal.Set();
        }
    }

    /// <summary>
    /// 執行控制命令
    /// </summary>
    private void ExecuteCommand(Packet2 frame)
    {
        uint length;

        switch (frame.Payload[0])
        {
            case 4:
                // Command 4 starts collecting chunks and sets closeSignal.
                batchMode = true;
                closeSignal.Set();
                return;

            case 5:
                if (frame.Payload.Length != 5)
                {
                    return;
                }

                // Command 5 is five bytes: a 32-bit length at offset 1. It flushes the list and
                // stays in batch mode.
                length = ReadUInt32(frame.Payload, 1);
                FlushPendingBatch(length);
                return;

            case 6:
                if (frame.Payload.Length != 6)
                {
                    return;
                }

                // Command 6 adds a state byte at offset 5. The flush must run before batchMode is
                // cleared, because FlushPendingBatch returns at once when batch mode is off.
                length = ReadUInt32(frame.Payload, 1);
                FlushPendingBatch(length);
                batchMode = false;
                endpoint = (ConnectionState)ReadByte(frame.Payload, 5);
                abortSignal.Set();
                StatusChanged2?.Invoke(this, endpoint);
                return;

            default:
                return;
        }
    }

    /// <summary>
    /// 將批次收到的區塊組成一筆資料
    /// </summary>
    private void FlushPendingBatch(uint length)
    {
        if (!batchMode)
        {
            return;
        }

        FrameData payload = null;

        lock (inboundFrames)
        {
            // An item is built only when exactly batchSize chunks arrived, and the list is cleared
            // either way. With batchSize 8 and 7 chunks received, nothing is queued and the chunks
            // are lost.
            if (inboundFrames.Count == batchSize)
            {
                payload = new FrameData(length, inboundFrames.ToArray());
            }
            inboundFrames.Clear();
        }

        if (payload == null)
        {
            return;
        }

        lock (packetQueue)
        {
            packetQueue.Enqueue(payload);
            flushSignal.Set();
        }
    }

    /// <summary>
    /// 建立訊框
    /// </summary>
    private Packet2 BuildFrame(byte type, byte command, ToggleState header)
    {
        return new Packet2
        {
            Type = type,
            Header = header,
            Payload = new[] { command }
        };
    }

    /// <summary>
    /// 建立附帶數值的訊框
    /// </summary>
    private Packet2 BuildFrameWithPayload(byte type, byte command, uint value, ToggleState header)
    {
        // Layout: the command byte at offset 0 and the value at offsets 1 to 4, five bytes in all.
        var body = new byte[5];
        WriteByte(body, 0, command);
        WriteUInt32(body, 1, value);

        return new Packet2
        {
            Type = type,
            Header = header,
            Payload = body
        };
    }

    private void SendFrame(byte type, byte command, ToggleState header)
    {
        // Queues the frame without waiting, unlike the Request helpers that block for a reply up
        // to timeout.
        EnqueuePacket(BuildFrame(type, command, header));
    }

    private byte[] RequestPayload(byte type, byte command, int timeout, ToggleState header)
    {
        var request = BuildFrame(type, command, header);
        var response = GetPacketOrThrow(request, timeout);

        // The reply's first byte is dropped, so a 3-byte reply gives a 2-byte body.
        var body = new byte[response.Payload.Length - 1];
        Array.Copy(response.Payload, 1, body, 0, body.Length);
        return body;
    }

    private string RequestText(byte type, byte command, int timeout, ToggleState header)
    {
        var body = RequestPayload(type, command, timeout, header);
        // The reply body is decoded as UTF-8.
        return Encoding.UTF8.GetString(body);
    }

    private byte RequestByte(byte type, byte command, int timeout, ToggleState header)
    {
        var request = BuildFrame(type, command, header);
        // The typed helpers share BuildFrame and differ only in which Get method reads the reply.
        return GetByteValue(request, timeout);
    }

    private bool RequestBool(byte type, byte command, int timeout, ToggleState header)
    {
        var request = BuildFrame(type, command, header);
        return GetBooleanValue(request, timeout);
    }

    private sbyte RequestSByte(byte type, byte command, int timeout, ToggleState header)
    {
        var request = BuildFrame(type, command, header);
        return GetSByteValue(request, timeout);
    }

    private uint RequestUInt(byte type, byte command, int timeout, ToggleState header)
    {
        var request = BuildFrame(type, command, header);
        return GetUInt32Value(request, timeout);
    }
}
