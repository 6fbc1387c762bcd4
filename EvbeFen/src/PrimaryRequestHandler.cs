/// <summary>
/// Configures the base file protocol with fixed values: a resource name looked up in the string
/// table, constant start and base addresses, and a checksum switch that always returns false. The
/// session and provider go unchanged to the base constructor.
/// </summary>
internal class PrimaryRequestHandler : ObfuscatedFileProtocol {
    public PrimaryRequestHandler(IEcuSession session, EcuProvider provider) : base(session, provider) {
    }
    protected override string ResourceName {
        get {
            return StringTable.GetString(5000);
        }
    }
    protected override uint StartAddress {
        get {
            return 4294893568u;
        }
    }
    protected override uint BaseAddress {
        get {
            return 16384u;
        }
    }
    protected override bool ChecksumEnabled {
        get {
            return false;
        }
    }
}
