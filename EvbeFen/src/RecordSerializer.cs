/// <summary>
/// Abstract contract that turns one LogEntry into a byte array.
/// </summary>
abstract class RecordSerializer
{
    public abstract byte[] Serialize(LogEntry entry);
}
