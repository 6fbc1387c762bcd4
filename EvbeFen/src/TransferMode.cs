/// <summary>
/// ReadWrite, 3, equals Read 1 combined bitwise with Write 2; IEcuConnection.TryExchange takes this
/// enum.
/// </summary>
internal enum TransferMode : int
{
    None = 0,
    Read = 1,
    Write = 2,
    ReadWrite = 3,
}
