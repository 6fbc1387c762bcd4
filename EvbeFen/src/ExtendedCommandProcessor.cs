internal class ExtendedCommandProcessor : CommandProcessorBase
{
    readonly byte[] calibrationBuffer = new byte[1048576];

    public override string AccessCode { get { return StringTable.GetString(27321); } }
    public override string ServiceName { get { return StringTable.GetString(27384); } }
    public override byte[] CalibrationData { get { return calibrationBuffer; } }

    public override void ProcessRequest(byte[] request)
    {
        byte command = request[0];

        if (command == 16)
        {
            HandleExtendedSession(request);
            return;
        }

        base.ProcessRequest(request);
    }

    void HandleExtendedSession(byte[] request)
    {
        if (request[1] == 135)
        {
            SendCommand(request, 18);
            return;
        }

        base.ProcessRequest(request);
    }
}
