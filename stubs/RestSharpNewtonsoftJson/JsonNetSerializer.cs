// Stand-in of RestSharp.Serializers.NewtonsoftJson's JsonNetSerializer (for RestSharp 106):
// an IRestSerializer that serializes request bodies and deserializes responses with Newtonsoft.Json.
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serialization;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public class JsonNetSerializer : IRestSerializer
    {
        public string[] SupportedContentTypes { get; } =
        {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        public DataFormat DataFormat => DataFormat.Json;

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj) => obj == null ? null : JsonConvert.SerializeObject(obj);

        public string Serialize(Parameter parameter) => Serialize(parameter.Value);

        public T Deserialize<T>(IRestResponse response) =>
            response.Content == null ? default : JsonConvert.DeserializeObject<T>(response.Content);
    }
}
