/// <summary>
/// Builds request bytes for an EcuKeyLoader: a key request is byte 1 then the 16-bit key
/// big-endian, and a parameter request is the low 16 address bits big-endian, bits 16–23 minus 2,
/// then the data size, so 0x03ABCD gives AB CD 01.
/// </summary>
internal class AddressEncoder : EcuKeyLoader {
    public override string[] LookupNames {
        get {
            return names;
        }
    }
    private readonly string[] names = new string[]{ParameterNames.NameFor16897};
    public AddressEncoder(Session session) : base(session) {
    }
    protected override byte[] BuildKeyRequest(ushort key) {
        return new byte[]{1, (byte)(key >> 8), (byte)key};
    }
    protected override byte[] BuildParamRequest(EvbeFen.Logging.LogParam param) {
        ushort address = (ushort)(param.ReadAddress & 65535u);
        byte page = default, size = default;
        page = (byte)((param.ReadAddress & 16711680u) >> 16);
        size = (byte)param.DataSize;
        page -= 2;
        return new byte[]{(byte)(address >> 8), (byte)address, page, size};
    }
}
