// Stand-in of RestSharp.Serializers.NewtonsoftJson's RestClientExtensions (for RestSharp 106):
// UseNewtonsoftJson makes the client read and write JSON bodies with Newtonsoft.Json.
using RestSharp;

namespace RestSharp.Serializers.NewtonsoftJson
{
    public static class RestClientExtensions
    {
        public static IRestClient UseNewtonsoftJson(this IRestClient client)
        {
            return client.UseSerializer(() => new JsonNetSerializer());
        }
    }
}
