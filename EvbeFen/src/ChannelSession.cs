using System;

internal abstract class ChannelSession : EcuProtocol
{
    private byte recentValue;
    private uint sequenceNumber;
    private DateTime recentValueTime = DateTime.MinValue;

    /// <summary>
    /// The last session value, valid for five seconds after it was set.
    /// </summary>
    protected byte RecentValue
    {
        get
        {
            if ((DateTime.Now - recentValueTime).TotalSeconds < 5)
            {
                return recentValue;
            }
            return 0;
        }
    }

    public uint SequenceNumber
    {
        get { return sequenceNumber; }
        set { sequenceNumber = value; }
    }

    protected virtual uint RegionOneStart
    {
        get { return 0; }
    }

    protected virtual uint RegionOneLength
    {
        get { return 0; }
    }

    protected virtual uint RegionTwoStart
    {
        get { return 0; }
    }

    protected virtual uint RegionTwoLength
    {
        get { return 0; }
    }

    public virtual string AccessCode
    {
        get { return ""; }
    }

    public virtual string ServiceName
    {
        get { return ""; }
    }

    protected ChannelSession()
    {
    }

    public void RequestStatus()
    {
        SetRecentValue(0xC0);
    }

    public override void ProcessRequest(byte[] request)
    {
        byte sid = request[0];
        switch (sid)
        {
            case 0x09:
                SendNamedValue(request, AccessCode);
                return;
            case 0x10:
                HandleSessionControl(request);
                return;
            case 0x27:
                HandleSecurityAccess(request);
                return;
            case 0x31:
                HandleRoutineControl(request);
                return;
            case 0x34:
                HandleTransferData(request);
                return;
            default:
                base.ProcessRequest(request);
                return;
        }
    }

    private void HandleSessionControl(byte[] request)
    {
        byte mode = request[1];
        if (mode == 0x81 || mode == 0x85 || mode == 0xC0)
        {
            SetRecentValue(mode);
            SendPayload(request, new byte[] { mode });
            return;
        }
        base.ProcessRequest(request);
    }

    private void HandleSecurityAccess(byte[] request)
    {
        byte level = request[1];
        if (level == 0x81)
        {
            var seed = new byte[] { request[1], 0, 0, 0, 0 };
            SendPayload(request, seed);
            return;
        }
        if (level == 0x82)
        {
            var reply = new byte[] { request[1] };
            SendPayload(request, reply);
            return;
        }
        throw new ProtocolException(request);
    }

    private void HandleRoutineControl(byte[] request)
    {
        byte routine = request[1];
        switch (routine)
        {
            case 0x81:
                switch (request[2])
                {
                    case 0x01:
                        SendPayload(request, new byte[] { 0x81, 2 });
                        return;
                    case 0x81:
                        EraseRegion(RegionOneStart, RegionOneLength);
                        SendPayload(request, new byte[] { 0x81, 1 });
                        return;
                    case 0x82:
                        EraseRegion(RegionOneStart, RegionOneLength);
                        EraseRegion(RegionTwoStart, RegionTwoLength);
                        SendPayload(request, new byte[] { 0x81, 1 });
                        return;
                    default:
                        throw new ProtocolException(request);
                }
            case 0x82:
                switch (request[2])
                {
                    case 0x00:
                        SendPayload(request, new byte[] { 0x82, 1 });
                        return;
                    case 0x01:
                        SendPayload(request, new byte[] { 0x82, 2 });
                        return;
                    default:
                        throw new ProtocolException(request);
                }
            default:
                base.ProcessRequest(request);
                return;
        }
    }

    private void EraseRegion(uint start, uint length)
    {
        for (int i = 0; i < length; i++)
        {
            CalibrationData[start + i] = 0xFF;
        }
    }

    private void HandleTransferData(byte[] request)
    {
        int remainder = request.Length - 8;
        if (remainder < 0 || remainder % 4 != 0)
        {
            throw new ProtocolException(StringTable.GetString(25764));
        }
        uint start = EndianBitConverter.ToUInt24(request, EvbeFen.Endian.Big, 2);
        int count = request[5];
        if (start >= CalibrationData.Length || start + count > CalibrationData.Length)
        {
            throw new ProtocolException(StringTable.GetString(25834));
        }
        var block = BlockCipher2.Decrypt(ArrayExtensions.Slice<byte>(request, 6, count), SequenceNumber);
        block.CopyTo(CalibrationData, (long)start);
        SendPayload(request, new byte[] { 2 });
    }

    private void SetRecentValue(byte value)
    {
        recentValueTime = DateTime.Now;
        recentValue = value;
    }
}
