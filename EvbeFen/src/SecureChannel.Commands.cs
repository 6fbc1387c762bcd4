/*
 * Builds device commands as a payload whose first byte selects the operation, wraps each in a
 * Packet2 carrying deviceHandle, and either waits for a boolean reply under a timeout or queues it
 * through EnqueuePacket without a reply. ReadImage and ReceivePacket drain the shared sendQueue
 * and inboundPackets queues. SendSetting/Disconnect2 and SendMessage/Release set and clear
 * IsEncrypted and IsSecured. SetFlagMode empties sendQueue and SendPacket empties inboundPackets,
 * so later reads see only newer entries.
 */
using System;

internal partial class SecureChannel : IEcuConnection, IFileStore
{
    public void SetFlagMode(FlagMode mode)
    {
        // Opcode goes at index 0 and the mode at index 1 as a 32-bit value written by WriteUInt32.
        byte[] bytes = new byte[5];
        bytes[0] = 33;
        WriteUInt32(bytes, 1, (uint)mode);

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 3, Payload = bytes };

        if (!GetBooleanValue(packet, DefaultTimeout))
            throw new TransportException(ResourceText.GetString(19755));

        // Runs only after the reply is true, so a failed mode change leaves queued entries for
        // ReadImage.
        lock (sendQueue)
            sendQueue.Clear();
    }

    public void LoadImage(byte[] image)
    {
        // The image is shifted one byte right to leave room for the opcode, which is written after
        // the copy.
        byte[] arrToSend = new byte[1 + image.Length];

        //set the content of the message
        Array.Copy(image, 0, arrToSend, 1, image.Length);

        WriteByte(arrToSend, 0, 34);

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 3, Payload = arrToSend };
        EnqueuePacket(packet);
    }

    public void Verify()
    {
        if (!RequestBool(3, 35, DefaultTimeout, deviceHandle))
            throw new TransportException(ResourceText.GetString(19715));
    }

    public byte[] ReadImage()
    {
        byte[] result = null;

        // Checks the queue under lock, then waits up to BaudRate milliseconds for outgoingSignal;
        // a signal with an empty queue loops again, and a timed-out wait returns null.
        while (true)
        {
            lock (sendQueue)
            {
                if (sendQueue.Count > 0)
                {
                    result = sendQueue.Dequeue();
                    break;
                }
            }

            if (!outgoingSignal.WaitOne(BaudRate))
                break;
        }

        return result;
    }

    public bool SendSetting(int setting)
    {
        byte[] bytes = new byte[5];
        bytes[0] = 0;
        WriteUInt32(bytes, 1, (uint)setting);

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 8, Payload = bytes };

        // A false reply leaves IsEncrypted unchanged rather than clearing it.
        bool returnResult = GetBooleanValue(packet, DefaultTimeout);
        if (returnResult)
        {
            IsEncrypted = true;
        }

        return returnResult;
    }

    public void Disconnect2()
    {
        SendFrame(8, 1, deviceHandle);
        IsEncrypted = false;
    }

    public bool SendMessage(byte param1, byte param2, byte param3)
    {
        byte[] bytes = new byte[4];
        bytes[0] = 2;
        bytes[1] = param1;
        bytes[2] = param2;
        bytes[3] = param3;

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 8, Payload = bytes };

        bool returnResult = GetBooleanValue(packet, 2000);
        if (returnResult)
        {
            IsSecured = true;
        }

        return returnResult;
    }

    public void Release()
    {
        // The flag is cleared before sending, so it stays false even if SendFrame throws.
        IsSecured = false;
        SendFrame(8, 3, deviceHandle);
    }

    public void SendWord(int context)
    {
        // 0..2047 fits in the 16-bit field; 2047 is written as ushort 2047.
        if (context < 0 || context > 2047)
            throw new ArgumentOutOfRangeException(ResourceText.GetString(29401));

        byte[] bytes = new byte[3];
        bytes[0] = 4;
        WriteUInt16(bytes, 1, (ushort)context);

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 8, Payload = bytes };
        EnqueuePacket(packet);
    }

    public void SendByte(int context)
    {
        if (context < 0 || context > 15)
            throw new ArgumentOutOfRangeException(ResourceText.GetString(29407));

        byte[] bytes = new byte[2];
        bytes[0] = 5;
        bytes[1] = (byte)context;

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 8, Payload = bytes };
        EnqueuePacket(packet);
    }

    public bool SendPacket(byte[] buffer)
    {
        byte[] bytes = new byte[1 + buffer.Length];
        Array.Copy(buffer, 0, bytes, 1, buffer.Length);
        // Unlike the other commands, the leading byte comes from BlockSize.
        WriteByte(bytes, 0, BlockSize);

        lock (inboundPackets)
            inboundPackets.Clear();

        Packet2 packet = new Packet2() { Header = deviceHandle, Type = 8, Payload = bytes };

        // The wait is at least 2500 ms: BaudRate 1000 gives 2500, 4000 gives 4000.
        int msWait = Math.Max(BaudRate, 2500);

        // isClosing is true only for the duration of the call; finally resets it even when
        // GetBooleanValue throws.
        isClosing = true;
        try
        {
            return GetBooleanValue(packet, msWait);
        }
        finally
        {
            isClosing = false;
        }
    }

    public byte[] ReceivePacket()
    {
        byte[] result = null;

        while (true)
        {
            lock (inboundPackets)
            {
                if (inboundPackets.Count > 0)
                {
                    result = inboundPackets.Dequeue();
                    break;
                }
            }

            // Same loop as ReadImage, but it waits on handshakeDone between checks of
            // inboundPackets.
            if (!handshakeDone.WaitOne(BaudRate))
                break;
        }

        return result;
    }
}
