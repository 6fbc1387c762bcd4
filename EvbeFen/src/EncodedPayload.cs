/// <summary>
/// Bytes a simulated module sent on the CAN link, with the addressing of that module.
/// </summary>
internal class EncodedPayload
{
    public AddressRange2 State { get; set; }
    public byte[] Data { get; set; }
}
