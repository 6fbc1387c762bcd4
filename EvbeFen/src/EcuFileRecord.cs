// ReSharper disable All

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// File record tying a stored file to its ECU type and filename, on top of the shared Id, Created
/// and Hash.
/// </summary>
public class EcuFileRecord : RecordBase
{
    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("EcuType")]
    public string EcuType { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Filename")]
    public string Filename { get; set; }
}
