// ReSharper disable All

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Product code record returned by the service. TunerId is a non-nullable int, so a missing key
/// deserialises as 0. Redeemable defaults to false when absent, and StatusCode is kept as raw text.
/// </summary>
public class ProductCode
{
    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Code")]
    public string Code { get; set; }

    /// <summary>Gets or sets the <see cref="int"/>.</summary>
    [Newtonsoft.Json.JsonProperty("TunerId")]
    public int TunerId { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("CompanyName")]
    public string CompanyName { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("StatusCode")]
    public string StatusCode { get; set; }

    /// <summary>Gets or sets the <see cref="bool"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Redeemable")]
    public bool Redeemable { get; set; }
}
