/*
 * Builds the byte layouts for slot definitions: a four-byte header with the slot id big-endian in
 * the middle, then five bytes per parameter.
 */
using EvbeFen.Logging;

internal class DefaultKeyLoader : EcuKeyLoader
{
    public override string[] LookupNames
    {
        get
        {
            return lookupNames;
        }
    }
    private readonly string[] lookupNames = new[]{ ParameterNames.NameFor16899 };

    public DefaultKeyLoader(Session session) : base(session)
    {
    }

    protected override byte[] BuildKeyRequest(ushort slotId)
    {
        return new byte[] { 0x02, (byte)(slotId>>8),(byte)slotId,0x14 };
    }

    protected override byte[] BuildParamRequest(LogParam param)
    {
        uint address = param.ReadAddress;
        int size = param.DataSize;

        // Address goes out big-endian, then one size byte, so 0x00FFA010 with size 2 gives 00 FF
        // A0 10 02; sizes above 255 are truncated.
        return new byte[] { 
            (byte)(address>>24),
            (byte)(address>>16),
            (byte)(address>>8),
            (byte)address,
            (byte)size,
        };
    }
}
