// ReSharper disable All
using System;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Ecu Info Model.
/// </summary>
public class EcuInfo
{
    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Type")]
    public string Type { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("CalId")]
    public string CalId { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("SerialNumber")]
    public string SerialNumber { get; set; }

    /// <summary>Gets or sets the <see cref="bool"/>.</summary>
    [Newtonsoft.Json.JsonProperty("RomDumpRequired")]
    public bool RomDumpRequired { get; set; }

    /// <summary>Gets or sets the <see cref="bool"/>.</summary>
    [Newtonsoft.Json.JsonProperty("CanDumpRom")]
    public bool CanDumpRom { get; set; }
}
