/// <summary>
/// Turns an ArchiveEntry into bytes; PacketEncoder is the concrete encoder, writing each field at a
/// fixed offset in a new buffer.
/// </summary>
internal abstract class BinaryEncoder
{
    public abstract byte[] Encode(ArchiveEntry entry);
}

internal class PacketEncoder : BinaryEncoder
{
    // Packs an entry into a fixed 32-byte record.
    public override byte[] Encode(ArchiveEntry entry)
    {
        byte[] buffer = new byte[32];

        // Layout: Id at 0–1 and LastModified at 2–9 are little-endian, Checksum at 10–12 is
        // big-endian, FileName gets 18 bytes from 13, and byte 31 stays zero.
        EndianBitConverter.WriteUInt16(entry.Id, EvbeFen.Endian.Little, buffer, 0);
        EndianBitConverter.WriteInt64(entry.LastModified, EvbeFen.Endian.Little, buffer, 2);
        EndianBitConverter.WriteUInt24(entry.Checksum, EvbeFen.Endian.Big, buffer, 10);
        EndianBitConverter.WriteFixedString(entry.FileName, 18, buffer, 13);

        return buffer;
    }
}
