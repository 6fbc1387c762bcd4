/// <summary>
/// TryReadHeader succeeds only when the service and instance ids are both 0x19, yielding two zero
/// bytes. Dispatch sends an empty reply for payload codes 0x14, 0x3e and 0x82 and passes other
/// packets to the base class.
/// </summary>
internal class HeaderReader : MessageHandlerBase
{
    public override bool TryReadHeader(int serviceId, int instancedId, out byte firstByte, out byte secondByte)
    {
        switch (serviceId)
        {
            case 0x19:
                if (instancedId == 0x19)
                {
                    firstByte = 0x00;
                    secondByte = 0x00;
                    return true;
                }

                break;
        }

        // Out parameters must be set on every return path, so failure also zeroes both.
        firstByte = 0x00;
        secondByte = 0x00;
        return false;
    }

    public override void Dispatch(Packet packet)
    {
        switch (packet.Payload[0])
        {
            case 0x14:
            case 0x3e:
            case 0x82:
                SendPacketResponse(packet, new byte[0]);
                break;
            default:
                base.Dispatch(packet);
                break;
        }
    }
}
