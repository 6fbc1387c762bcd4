/// <summary>
/// Routes service bytes 16, 20 and 19; every other service falls through to the base handler. Reads
/// frame[0], so an empty frame throws before any routing.
/// </summary>
internal class StatusFrameReader : EcuProtocol {
    public override void ProcessRequest(byte[] frame) {
        switch (frame[0]) {
        case 16:
            HandleSessionControl(frame);
            return;
        case 20:
            HandleSetAddress(frame, null);
            return;
        case 19:
            HandleReadRequest(frame);
            return;
        default:
            base.ProcessRequest(frame);
            return;
        }
    }
    private void HandleSessionControl(byte[] frame) {
        byte sessionType = frame[1];
        // Only session types 1 and 64 are stored and acknowledged with an empty payload; 95 is a
        // query that echoes the stored value.
        if (sessionType == 1 || sessionType == 64) {
            _sessionType = sessionType;
            SendPayload(frame, new byte[0]);
            return;
        }
        if (sessionType == 95) {
            SendPayload(frame, new byte[]{_sessionType});
            return;
        }
        throw new ProtocolException(frame);
    }
    private void HandleReadRequest(byte[] frame) {
        byte subFunction = frame[1];
        // Only sub-function 128 is accepted here, unlike ExtendedFrameReader, which takes 129 and
        // 130.
        if (subFunction != 128) {
            throw new ProtocolException(frame);
        }
        HandleReadFlags(frame);
    }
    /// <summary>
    /// Starts at 1, so a query sent before any session change reports type 1.
    /// </summary>
    private byte _sessionType = 1;
}
internal class ExtendedFrameReader : EcuProtocol {
    public override void ProcessRequest(byte[] frame) {
        byte service = frame[0];
        if (service == 19) {
            HandleExtendedRequest(frame);
            return;
        }
        if (service == 20) {
            HandleSetAddress(frame, null);
            return;
        }
        base.ProcessRequest(frame);
    }
    private void HandleExtendedRequest(byte[] frame) {
        byte subFunction = frame[1];
        switch (subFunction) {
        case 129:
            HandleReadFlags(frame);
            return;
        // Sub-function 130 always answers with a single zero byte.
        case 130:
            byte[] payload = new byte[1];
            payload[0] = 0;
            SendPayload(frame, payload);
            return;
        default:
            throw new ProtocolException(frame);
        }
    }
}
