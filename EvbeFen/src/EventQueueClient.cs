using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;

/// <summary>
/// Client for one remote service: signs in with two stored credentials and turns failed replies
/// into typed exceptions.
/// </summary>
internal class EventQueueClient
{
    private readonly RestClient client;
    private string BaseUrl => $"{StringTable.GetString(24408)}{DownloaderBase.DefaultAccept}{StringTable.GetString(24395)}";

    public EventQueueClient()
    {
        // The tracking credentials, read where CredentialCacheBuilder stores them (as TrackingClient,
        // its twin, reads them): user name and password under auth type 866964, the secret under 866841.
        NetworkCredential primary = DownloaderBase.Credentials2.GetCredential(new Uri(WebFileClientBase.LansavexCollectorApiUrl), ResourceText.GetString(866964));
        NetworkCredential secondary = DownloaderBase.Credentials2.GetCredential(new Uri(WebFileClientBase.LansavexCollectorApiUrl), ResourceText.GetString(866841));
        // The user name and password come from the first credential; only the password is taken
        // from the second.
        CompositeAuthenticator authenticator = new CompositeAuthenticator(primary.UserName, primary.Password, secondary.Password);
        client = new RestClient(BaseUrl)
        {
            Authenticator = authenticator
        };
        if (DownloaderBase.UserAgent != null)
        {
            client.UserAgent = DownloaderBase.UserAgent;
        }
        client.UseNewtonsoftJson();
    }

    public async Task GetResourceAsync(string resource, CancellationToken cancellationToken = default(CancellationToken))
    {
        RestRequest request = new RestRequest();
        // The resource goes in the request body as a single parameter.
        request.AddParameter(StringTable.GetString(24066), resource, ParameterType.RequestBody);
        IRestResponse response = await client.ExecuteAsync(request, Method.POST, cancellationToken);
        if (!response.IsSuccessful)
        {
            ThrowForError(response);
        }
    }

    /// <summary>
    /// Checks run in order: cancellation, then transport failure, then 401, then an error body.
    /// Only the first match is thrown.
    /// </summary>
    private void ThrowForError(IRestResponse response)
    {
        // Aborted means the request was cancelled, so it surfaces as cancellation, not as a
        // network error.
        if (response.ResponseStatus == ResponseStatus.Aborted)
        {
            throw new OperationCanceledException();
        }
        // Any other non-completed status means no HTTP reply arrived, so there is no body or
        // status code to inspect.
        if (response.ResponseStatus != ResponseStatus.Completed)
        {
            throw new WebException(response.ErrorMessage);
        }
        // A 401 is reported from the status line alone; any body it carries is ignored.
        if ((int)response.StatusCode == 401)
        {
            throw new ApiServerException(response.StatusDescription);
        }
        // An empty body has nothing to parse, so the status text is used.
        if (response.Content == "")
        {
            throw new ApiException(response.StatusDescription);
        }
        ErrorResponse error;
        try
        {
            error = JsonConvert.DeserializeObject<ErrorResponse>(response.Content);
        }
        catch (JsonException)
        {
            throw new ApiException(response.StatusDescription);
        }
        // A body that parses but has no Description, or is the JSON literal null, falls back to
        // the status text as well.
        if (error == null || error.Description == null)
        {
            throw new ApiException(response.StatusDescription);
        }
        throw new ApiException(error.Description);
    }

    private class ErrorResponse
    {
        private string error;
        private string message;
        private string description;
        private int statusCode;

        [JsonProperty("Error")]
        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                error = value;
            }
        }

        [JsonProperty("Message")]
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        [JsonProperty("Description")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        [JsonProperty("StatusCode")]
        public int StatusCode
        {
            get
            {
                return statusCode;
            }
            set
            {
                statusCode = value;
            }
        }
    }
}
