/// <summary>
/// The CAN addressing record of TransferOptions as the other generation's profiles and link code
/// write it. Each group of names below sets the same slots: the 29-bit flag of the request id
/// (IsEnabled), the extended-addressing flag (IsAuthenticated), the request id (Timeout), the
/// response id (MaxSize) and the two extended-address bytes (Priority, Retries).
/// </summary>
internal class AddressRange2 : TransferOptions
{
    public bool IsExtended { get => IsEnabled; set => IsEnabled = value; }
    public bool IsFunctional { get => IsAuthenticated; set => IsAuthenticated = value; }
    public uint RequestId { get => Timeout; set => Timeout = value; }
    public uint ResponseId { get => MaxSize; set => MaxSize = value; }

    public bool IsExtendedId { get => IsEnabled; set => IsEnabled = value; }
    public bool UseExtendedAddressing { get => IsAuthenticated; set => IsAuthenticated = value; }

    public bool UseExtendedRequestId { get => IsEnabled; set => IsEnabled = value; }
    public bool UseExtendedResponseId { get => IsAuthenticated; set => IsAuthenticated = value; }

    public bool StartExclusive { get => IsEnabled; set => IsEnabled = value; }
    public bool EndExclusive { get => IsAuthenticated; set => IsAuthenticated = value; }
    public uint Start { get => Timeout; set => Timeout = value; }
    public uint End { get => MaxSize; set => MaxSize = value; }

    public bool IsCompressed { get => IsEnabled; set => IsEnabled = value; }
    public bool IsBanked { get => IsAuthenticated; set => IsAuthenticated = value; }
    public uint StartAddress { get => Timeout; set => Timeout = value; }
    public uint EndAddress { get => MaxSize; set => MaxSize = value; }
    public byte StartBank { get => Priority; set => Priority = value; }
    public byte EndBank { get => Retries; set => Retries = value; }

    public bool AddSubaruGroup { get => IsEnabled; set => IsEnabled = value; }
    public bool AddSubaruBroadcast { get => IsAuthenticated; set => IsAuthenticated = value; }
    public uint AddSubaruDID { get => Timeout; set => Timeout = value; }
    public uint AddSubaruResponse { get => MaxSize; set => MaxSize = value; }
}
