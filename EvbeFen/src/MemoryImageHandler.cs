/// <summary>
/// Unit variant with a 1 MiB zero-filled flash image that turns down session sub-function 0x87.
/// </summary>
internal class MemoryImageHandler : ProtocolHandlerBase
{
    public override string PrimaryText => ResourceText.GetString(10451);
    public override string SecondaryText => ResourceText.GetString(10440);

    private readonly byte[] memoryImage = new byte[0x100000];
    public override byte[] MemoryImage => memoryImage;

    public override void ProcessMessage(byte[] message)
    {
        // Service 0x10 goes here first so that 0x87 is refused before the shared session handler
        // sees it.
        switch (message[0])
        {
            case 0x10:
                HandleSessionControl(message);
                break;

            default: base.ProcessMessage(message); break;
        }
    }

    private void HandleSessionControl(byte[] request)
    {
        switch (request[1])
        {
            case 0x87:
                // Negative code 0x12; every other sub-function goes on to the shared handler.
                SendNegativeResponse(request, 0x12); break;
            default: base.ProcessMessage(request); break;
        }
    }
}
