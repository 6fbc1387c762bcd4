#nullable disable
internal class RawPacketHandler : EcuProtocol {
    public override void ProcessRequest(byte[] data) {
        // An empty array throws here; command bytes other than 20 and 62 are ignored.
        byte command = data[0];
        if (command == 20) {
            HandleBlockRequest(data);
        } else if (command == 62) {
            SendEmpty(data);
        }
    }
}
