using System;
using EvbeFen;

internal abstract class CommandProcessorBase : EcuRequestHandler
{
    const int RoutineTimeoutMs = 5000;

    DateTime routineStartTime = DateTime.MinValue;
    int primaryMode;
    int secondaryMode;

    protected override uint DeviceId { get { return 29009u; } }
    protected override string DeviceName { get { return StringTable.GetString(27543); } }
    protected override string DataFileName { get { return StringTable.GetString(27532); } }
    protected override uint BaseAddress { get { return 996600u; } }
    protected override uint PageSize { get { return 1026456u; } }
    protected override bool UsesExtendedAddressing { get { return true; } }
    protected override string ParamFileName { get { return StringTable.GetString(27565); } }
    protected override uint PrimaryDataId { get { return 63u; } }

    public override void ProcessRequest(byte[] request)
    {
        byte command = request[0];

        if (command == 1)
        {
            HandleSessionCommand(request);
            return;
        }

        if (command == 16)
        {
            HandleSessionControl(request);
            return;
        }

        if (command > 16)
        {
            switch (command)
            {
            case 35:
                HandleReadMemory(request);
                return;

            case 48:
                HandleModeControl(request);
                return;

            case 49:
                HandleRoutineControl(request);
                return;

            case 50:
                HandleStatusRequest(request);
                return;
            }
        }

        base.ProcessRequest(request);
    }

    protected void HandleSessionCommand(byte[] request)
    {
        byte subFunction = request[1];

        switch (subFunction)
        {
        case 0:
            SendPayload(request, new byte[5] { 0, 191, 158, 232, 147 });
            return;

        case 32:
            SendPayload(request, new byte[5] { 32, 145, 7, 224, 25 });
            return;

        case 64:
            SendPayload(request, new byte[5] { 64, 254, 220, 128, 1 });
            return;

        case 96:
            SendPayload(request, new byte[5] { 96, 4, 0, 0, 0 });
            return;

        case 128:
        case 160:
        case 192:
        case 224:
            SendCommand(request, 18);
            return;

        default:
            HandleSubCommand(request);
            return;
        }
    }

    void HandleSessionControl(byte[] request)
    {
        byte sessionType = request[1];

        if (sessionType != 251)
        {
            base.ProcessRequest(request);
            return;
        }

        SendPayload(request, new byte[1] { sessionType });
    }

    void HandleReadMemory(byte[] request)
    {
        if (request.Length != 7)
        {
            throw new ProtocolException(request);
        }

        uint address = EndianBitConverter.ToUInt32(request, Endian.Big, 1);

        if (request[5] != 0)
        {
            throw new ProtocolException(request);
        }

        byte length = request[6];

        if ((long)address >= CalibrationData.Length || (long)(address + length) > CalibrationData.Length)
        {
            throw new UnsupportedCommandException(StringTable.GetString(27186));
        }

        byte[] data = ArrayExtensions.Slice<byte>(CalibrationData, (int)address, length);
        SendPayload(request, data);
    }

    protected override byte[] GetDataForIdentifier(ushort identifier)
    {
        if (identifier == 0x130E)
            return BuildModeStatus();
        else
            return base.GetDataForIdentifier(identifier);
    }

    byte[] BuildModeStatus()
    {
        byte status = 0;

        switch (primaryMode)
        {
        case 1:
            status |= 0x4;
            break;

        case 2:
            status |= 0x2;
            break;

        case 3:
            status |= 0x1;
            break;
        }

        if (secondaryMode != 0)
            status |= 0x8;

        return new byte[2] { status, 0 };
    }

    void HandleModeControl(byte[] request)
    {
        if (RecentValue != 192)
        {
            SendCommand(request, 127);
            return;
        }

        if (request[1] == 40 && request[2] == 32)
        {
            byte mode = request[3];

            if (mode > 4)
                throw new ProtocolException(request);

            primaryMode = mode;

            if (mode != 0)
                secondaryMode = 0;

            SendPayload(request, new byte[] { 40, 1 });
            return;
        }

        if (request[1] == 45 && request[2] == 128)
        {
            byte mode = request[3];

            if (mode > 1)
                throw new ProtocolException(request);

            secondaryMode = mode;

            if (mode != 0)
                primaryMode = 0;

            SendPayload(request, new byte[] { 45, 1 });
            return;
        }

        throw new ProtocolException(request);
    }

    void HandleRoutineControl(byte[] request)
    {
        if (RecentValue == 133)
        {
            base.ProcessRequest(request);
            return;
        }

        if (RecentValue != 192)
        {
            SendCommand(request, 127);
            return;
        }

        RequestStatus();

        byte routineId = request[1];
        byte action = request[2];

        if (routineId != 3 && routineId != 6)
        {
            base.ProcessRequest(request);
            return;
        }

        if (action == 0)
        {
            routineStartTime = DateTime.Now;
            SendPayload(request, new byte[2] { routineId, 1 });
            return;
        }

        if (action == 1)
        {
            TimeSpan elapsed = DateTime.Now.Subtract(routineStartTime);
            byte result = (byte)(elapsed.TotalMilliseconds > RoutineTimeoutMs ? 2 : 1);
            SendPayload(request, new byte[2] { routineId, result });
            return;
        }

        throw new ProtocolException(request);
    }

    void HandleStatusRequest(byte[] request)
    {
        if (RecentValue != 192)
        {
            SendCommand(request, 127);
            return;
        }

        RequestStatus();
        SendPayload(request, new byte[0]);
    }
}
