/// <summary>
/// Names four connection states; IEcuConnection reports changes between them through
/// ConnectionStateChanged.
/// </summary>
internal enum ConnectionState : int
{
    /// <summary>
    /// The four states run from 0 to 3, and Disconnected is the default value.
    /// </summary>
    Disconnected = 0,
    Connecting = 1,
    Connected = 2,
    Faulted = 3,
}
