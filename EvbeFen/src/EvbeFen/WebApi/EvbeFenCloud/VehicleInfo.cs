// ReSharper disable All
namespace EvbeFen.WebApi.EvbeFenCloud
{
    using System;

    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json;

    /// <summary>
    /// Vehicle Information.
    /// </summary>
    public class VehicleInfo
    {
        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Vin")]
        public string Vin { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Make")]
        public string Make { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Model")]
        public string Model { get; set; }

        /// <summary>Gets or sets the <see cref="System.Nullable&lt;int&gt;"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Year")]
        public System.Nullable<int> Year { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("FuelType")]
        public string FuelType { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Transmission")]
        public string Transmission { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("WheelDrive")]
        public string WheelDrive { get; set; }

        /// <summary>Gets or sets the <see cref="string"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Region")]
        public string Region { get; set; }

        /// <summary>
        /// Nullable, like Year, so a missing or null JSON value stays null instead of becoming
        /// zero. Code reading it must handle the null case rather than assume a displacement. Ecus
        /// can likewise be null when the key is absent, so check before iterating.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("EngineDisplacement")]
        public System.Nullable<int> EngineDisplacement { get; set; }

        /// <summary>Gets or sets the <see cref="EcuInfo"/>.</summary>
        [Newtonsoft.Json.JsonProperty("Ecus")]
        public global::EcuInfo[] Ecus { get; set; }
    }
}
