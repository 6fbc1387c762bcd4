/// <summary>
/// Supplies the inherited file protocol with a string-table resource name and two fixed addresses;
/// the constructor only passes its arguments on.
/// </summary>
internal class GenericImage : ObfuscatedFileProtocol {
    public GenericImage(IEcuSession session, EcuProvider provider) : base(session, provider) {
    }
    protected override string ResourceName {
        get {
            return StringTable.GetString(14414);
        }
    }
    protected override uint StartAddress {
        get {
            // Equals 0xFFFF3000 in hexadecimal.
            return 4294914048u;
        }
    }
    protected override uint BaseAddress {
        get {
            return 8192u;
        }
    }
}
