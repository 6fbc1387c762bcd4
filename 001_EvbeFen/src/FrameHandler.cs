/// <summary>
/// Simulated K-line unit (the twin of HeaderReader): answers the 0x19/0x19 header read, and tester
/// present, clear and stop requests with an empty positive frame.
/// </summary>
internal class FrameHandler : EcuProtocol
{
    public override bool TryRead(int serviceId, int instancedId, out byte firstByte, out byte secondByte)
    {
        firstByte = 0x00;
        secondByte = 0x00;
        return serviceId == 0x19 && instancedId == 0x19;
    }

    public override void HandleResponse(Packet packet)
    {
        switch (packet.Payload[0])
        {
            case 0x14:
            case 0x3e:
            case 0x82:
                SendFrameWithData(packet, new byte[0]);
                break;
            default:
                base.HandleResponse(packet);
                break;
        }
    }
}
