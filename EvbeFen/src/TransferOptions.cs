/// <summary>
/// CAN addressing of a module: the request id (Timeout) and response id (MaxSize) with their
/// 29-bit flags (IsEnabled, IsAuthenticated) and the optional extended-address bytes (Priority,
/// Retries). Routing compares instances by value, so a record built from a received frame finds
/// the module registered with the same values.
/// </summary>
internal class TransferOptions
{
    public bool IsEnabled { get; set; }
    public bool IsAuthenticated { get; set; }
    public bool IsReadOnly { get; set; }
    public uint Timeout { get; set; }
    public byte Priority { get; set; }
    public uint MaxSize { get; set; }
    public byte Retries { get; set; }

    public override bool Equals(object obj)
    {
        return obj is TransferOptions other && IsEnabled == other.IsEnabled && IsAuthenticated == other.IsAuthenticated
            && IsReadOnly == other.IsReadOnly && Timeout == other.Timeout && Priority == other.Priority
            && MaxSize == other.MaxSize && Retries == other.Retries;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(IsEnabled, IsAuthenticated, IsReadOnly, Timeout, Priority, MaxSize, Retries);
    }
}
