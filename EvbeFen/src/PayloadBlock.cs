/// <summary>
/// Bytes a simulated module sent on the ISO-TP link, with the addressing of that module.
/// </summary>
internal class PayloadBlock
{
    public TransferOptions Header { get; set; }
    public byte[] Data { get; set; }
}
