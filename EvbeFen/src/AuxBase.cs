/// <summary>
/// Shared defaults for auxiliary and transmission profiles. A subclass must override SupportsRead
/// to allow reading, as TcmProfileA does.
/// </summary>
abstract class AuxBase : EcuInfo2
{
    public override bool SupportsRead
        => false;
    public override bool SupportsWrite
        => true;

    public override ProtocolType Protocol
        => ProtocolType.Restricted;
}
