using System.Net.Sockets;

/// <summary>
/// Plain settings holder for one connection; no property is checked or given a default here.
/// </summary>
internal class ConnectionOptions
{
    public bool IsEnabled { get; set; }
    public string Label { get; set; }
    public string Address { get; set; }
    public string Token { get; set; }
    public string Secret { get; set; }
    public string Realm { get; set; }
    public string Alias { get; set; }
    public int Timeout { get; set; }
    public string Description { get; set; }
    public bool IsVerbose { get; set; }
}
