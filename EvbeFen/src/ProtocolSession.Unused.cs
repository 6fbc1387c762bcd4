/// <summary>
/// Fixed key byte, key mask and no compression for the diagnostic-link variant of the base session.
/// </summary>
internal class ProtocolSession : EcuSessionBase2 {
    protected override byte KeyByte {
        get {
            return 13;
        }
    }
    protected override uint KeyMask {
        get {
            return 247174723u;
        }
    }
    protected override bool UseCompression {
        get {
            return false;
        }
    }
    public ProtocolSession(ProtocolHandler2 handler) : base(handler) {}
}
