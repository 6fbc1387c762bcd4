// ReSharper disable All
namespace EvbeFen.WebApi.EvbeFenCloud
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json;

    /// <summary>
    /// Tuner record as exchanged with the cloud service. Each property maps to the JSON key of the
    /// same name, so renaming a property is safe but changing a JsonProperty string breaks the wire
    /// format. CustomTunes and OtsTunes default to false when the key is absent.
    /// </summary>
    public class Tuner
    {
        /// <summary>Gets or sets the <see cref="int"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Id")]
        public int Id { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Company")]
        public string Company { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Website")]
        public string Website { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Email")]
        public string Email { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        /// <summary>Gets or sets the <see cref="bool"/>.</summary>
        [Newtonsoft.Json.JsonProperty("CustomTunes")]
        public bool CustomTunes { get; set; }

        /// <summary>Gets or sets the <see cref="bool"/>.</summary>
        [Newtonsoft.Json.JsonProperty("OtsTunes")]
        public bool OtsTunes { get; set; }
    }
}
