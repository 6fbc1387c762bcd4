/// <summary>
/// Specializes the shared flash session only by the image name, which it reads from the string
/// table, and passes the session and provider unchanged to the base constructor.
/// </summary>
internal class FlashBlockA : FlashSessionBase {
    public FlashBlockA(IEcuSession session, EcuProvider provider) : base(session, provider) {
    }
    protected override string ImageName {
        get {
            return StringTable.GetString(5046);
        }
    }
}
