/// <summary>
/// Routes byte messages by their first byte: 0x13 goes to a status handler that answers by the
/// second byte, 0x14 is passed unchanged to SendRaw with a null ushort, and other codes go to the
/// base class.
/// </summary>
internal class ControlHandler : MessageHandlerBase
{
    public override void HandlePacket(byte[] message)
    {
        switch (message[0])
        {
            case 0x14:
                SendRaw(message, default(ushort?));
                break;
            case 0x13:
                HandleStatusRequest(message);
                break;
            default:
                base.HandlePacket(message);
                break;
        }
    }

    private void HandleStatusRequest(byte[] message)
    {
        byte[] response = default(byte[]);
        switch (message[1])
        {
            case 0x81:
                SendAcknowledge(message);
                return;
            case 0x82:
                // Sub-code 0x82 gets a single zero byte as its response; any sub-code other than
                // 0x81 or 0x82 throws instead of responding.
                response = new byte[1];
                response[0] = 0;
                break;
            default:
                throw new SettingsDataException(message);
        }

        SendResponse(message, response);
    }
}
