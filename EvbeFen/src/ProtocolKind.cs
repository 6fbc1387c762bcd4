/// <summary>
/// Can is zero and the default; IEcuConnection.SetProtocol takes these values.
/// </summary>
internal enum ProtocolKind : int
{
    Can = 0,
    Kline = 1,
    Iso = 2,
}
