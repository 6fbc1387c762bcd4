/// <summary>
/// Supplies its base protocol with a resource name and two fixed addresses; the session and
/// provider pass straight to the base constructor.
/// </summary>
internal class LookupDescriptor : ObfuscatedFileProtocol {
    public LookupDescriptor(IEcuSession session, EcuProvider provider) : base(session, provider) {
    }
    protected override string ResourceName {
        get {
            // The name is looked up in the string table instead of being written inline.
            return StringTable.GetString(4938);
        }
    }
    protected override uint StartAddress {
        get {
            return 4294918144u;
        }
    }
    protected override uint BaseAddress {
        get {
            return 16384u;
        }
    }
}
