// ReSharper disable All

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Record that adds only a Name to the shared base fields.
/// </summary>
public class NamedRecord : RecordBase
{
    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Name")]
    public string Name { get; set; }
}
