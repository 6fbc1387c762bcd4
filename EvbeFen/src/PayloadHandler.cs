/// <summary>
/// Holds one selected-mode byte across messages and routes by first byte: 0x10 sets or queries that
/// mode, 0x13 is acknowledged only with sub-code 0x80, 0x14 goes to SendRaw unchanged, and others
/// go to the base class.
/// </summary>
internal class PayloadHandler : MessageHandlerBase
{
    private byte selectedMode = 0x01;

    public override void HandlePacket(byte[] message)
    {
        switch (message[0])
        {
            case 0x10:
                HandleModeRequest(message);
                break;
            case 0x14:
                SendRaw(message, default(ushort?));
                break;
            case 0x13:
                HandleConfirmation(message);
                break;
            default:
                base.HandlePacket(message);
                break;
        }
    }

    private void HandleModeRequest(byte[] message)
    {
        // The second byte is both the sub-code and, for 0x01 or 0x40, the new mode; e.g. message
        // 10 40 stores 0x40, and a later 10 5f replies with 40.
        byte mode = message[1];
        switch (message[1])
        {
            case 0x01:
            case 0x40:
                selectedMode = mode;
                SendResponse(message, new byte[0]);
                break;
            case 0x5f:
                SendResponse(message, new byte[] { selectedMode });
                break;
            default:
                throw new SettingsDataException(message);
        }
    }

    private void HandleConfirmation(byte[] message)
    {
        if (message[1] == 0x80)
        {
            SendAcknowledge(message);
        }
        else
        {
            throw new SettingsDataException(message);
        }
    }
}
