/// <summary>
/// Routes an extended message by its second byte: 176 goes to HandleReadFlags, and any other value
/// throws.
/// </summary>
internal class PacketDispatcher : MessageHandlerBase
{
    private void HandleExtendedMessage(byte[] message)
    {
        // The message needs at least two bytes, or indexing throws before any routing happens.
        if (message[1] == 176)
        {
            HandleReadFlags(message);
            return;
        }
        throw new SettingsDataException(message);
    }

    public PacketDispatcher()
    {
    }
}
