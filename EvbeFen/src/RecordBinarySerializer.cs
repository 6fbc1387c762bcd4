/// <summary>
/// Packs a log entry into 32 bytes: little-endian sequence number at offset 0, little-endian
/// timestamp at 2, big-endian checksum at 10, and a 17-byte label field at 14.
/// </summary>
class RecordBinarySerializer : RecordSerializer
{
    public override byte[] Serialize(LogEntry entry)
    {
        var buffer = new byte[32];

        EndianConverter.WriteUInt16(entry.SequenceNumber, EvbeFen.Endian.Little, buffer, 0);

        EndianConverter.WriteDateTime(entry.Timestamp, EvbeFen.Endian.Little, buffer, 2);

        EndianConverter.WriteUInt32(entry.Checksum, EvbeFen.Endian.Big, buffer, 10);

        EndianConverter.WriteString(entry.Label, 17, buffer, 14);

        return buffer;
    }
}
