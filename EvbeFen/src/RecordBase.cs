// ReSharper disable All
using System;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

/// <summary>
/// Abstract base sharing Id, Created and Hash across file and version records. A missing Created
/// deserialises as DateTime.MinValue rather than null.
/// </summary>
public abstract class RecordBase
{
    /// <summary>Gets or sets the <see cref="int"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Id")]
    public int Id { get; set; }

    /// <summary>Gets or sets the <see cref="System.DateTime"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Created")]
    public System.DateTime Created { get; set; }

    /// <summary>Gets or sets the <see cref="string"/>.</summary>
    [Newtonsoft.Json.JsonProperty("Hash")]
    public string Hash { get; set; }
}
