/// <summary>
/// Holds the settings for one connection, such as address, credentials, token, endpoint, timeout
/// and flags, with no logic or validation of its own.
/// </summary>
internal class ConnectionSettings
{
    public bool Enabled { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public string Token { get; set; }
    public string Endpoint { get; set; }
    public int Timeout { get; set; }
    public string Label { get; set; }
    public bool Verbose { get; set; }

}
