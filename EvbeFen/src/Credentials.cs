using System;
using System.Net;
using System.Numerics;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using RestSharp;
using Newtonsoft.Json;

class TokenAuthenticator : IAuthenticator
{
    public string Token { get; set; }

    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // An empty or whitespace token fails before sending rather than sending "Bearer " with
        // nothing after it.
        if (string.IsNullOrWhiteSpace(this.Token))
        {
            throw new InvalidOperationException("Access token is null");
        }

        // AddOrUpdate replaces an earlier Authorization header, so re-running on the same request
        // does not duplicate it.
        request.AddOrUpdateParameter("Authorization", $"Bearer {this.Token}", ParameterType.HttpHeader);
    }
}

class ApiException : Exception
{
    public ApiException(string message) : base(message)
    {
    }
}
class UnauthorizedException : ApiException
{
    public UnauthorizedException(string message) : base(message)
    {
    }
}

/// <summary>
/// Uses two different methods successively to generate the Authorization headers
/// </summary>
class BasicAndBodyHashAuthenticator : IAuthenticator
{
    private readonly HttpBasicAuthenticator _basicAuth;
    private readonly BodyHashAuthenticator _hashAuth;

    public BasicAndBodyHashAuthenticator(string username, string password, string apiSecret)
    {
        this._basicAuth = new HttpBasicAuthenticator(username, password);
        this._hashAuth = new BodyHashAuthenticator(apiSecret);
    }

    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // Basic credentials are applied before the body hash; the hash step only reads the body
        // parameter, so it does not depend on the headers added here.
        this._basicAuth.Authenticate(client, request);
        this._hashAuth.Authenticate(client, request);
    }
}

class BodyHashAuthenticator : IAuthenticator
{
    private readonly byte[] _apiSecret;
    private readonly SHA256 _sha256;

    /// <summary>
    ///     Initializes a new instance of the <see cref="BodyHashAuthenticator" /> class.
    /// </summary>
    /// <param name="apiSecret">The API Secret</param>
    /// <exception cref="ArgumentNullException"><i>apiSecret</i> is null</exception>
    /// <exception cref="ArgumentException"><i>apiSecret</i> is empty or whitespace</exception>
    public BodyHashAuthenticator(string apiSecret)
    {
        if (apiSecret is null)
        {
            throw new ArgumentNullException(nameof(apiSecret));
        }

        if (string.IsNullOrWhiteSpace(apiSecret))
        {
            throw new ArgumentException("The value cannot be an empty string or composed entirely of whitespace", nameof(apiSecret));
        }

        // ASCII encoding turns any non-ASCII character of the secret into '?', so such secrets
        // hash differently from their UTF-8 form.
        this._apiSecret = Encoding.ASCII.GetBytes(apiSecret);
        this._sha256 = new SHA256Managed();
    }

    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // Extract the parameter value
        var parameter = request.Parameters.Find(p => (p.Type == ParameterType.RequestBody));

        // Requests with no body get no X-HashKey header and no exception.
        if (parameter is not null)
        {
            var parameterValue = parameter.Value;

            // Convert the parameter into bytes
            byte[] postDataAsBytes;

            if (parameterValue is byte[] bytes)
            {
                postDataAsBytes = bytes;
            }
            else if (parameterValue is string dataAsString)
            {
                // A string body is encoded with the client's Encoding, so that encoding must match
                // the one used to send the body, or the hash will not match what the service
                // receives.
                postDataAsBytes = client.Encoding.GetBytes(dataAsString);
            }
            else
            {
                // Only byte arrays and strings can be hashed; any other body type stops the
                // request from being sent.
                throw new NotSupportedException("Invalid RequestBody parameter type");
            }

            // Secret goes first, then the body, so the digest covers both in that order; swapping
            // them gives a different hash.
            var memoryStream = new MemoryStream();

            // Add the apiSecret to the stream
            memoryStream.Write(this._apiSecret);

            // Now, add the post data
            memoryStream.Write(postDataAsBytes);

            // Compute and convert hash to Hexadecimal
            memoryStream.Position = 0;

            // Hex of SHA-256 over apiSecret bytes followed by body bytes: 64 lowercase characters,
            // since each byte gives two hex digits once the dashes are removed.
            var hashStr = BitConverter.ToString(this._sha256.ComputeHash(memoryStream))
                                      .Replace("-", "")
                                      .ToLower();

            // Add the parameter to the request as Header
            request.AddOrUpdateParameter("X-HashKey", hashStr, ParameterType.HttpHeader);
        }
    }
}

class TrackingClient
{
    private static readonly string _apiUrl = ServerSetting.Address + "v1/tracking";
    private readonly RestClient _client;

    public TrackingClient()
    {
        // Get username/password (CredentialCacheBuilder stores them under auth type 866964)
        var credential = WebFileClientBase.Credentials.GetCredential(new Uri(WebFileClientBase.LansavexCollectorApiUrl), ResourceText.GetString(866964));

        // Get API secret (stored under auth type 866841, with no user name)
        var apiSecretCredential = WebFileClientBase.Credentials.GetCredential(new Uri(WebFileClientBase.LansavexCollectorApiUrl), ResourceText.GetString(866841));

        // Create authenticator
        var authenticator = new BasicAndBodyHashAuthenticator(
            credential.UserName,
            credential.Password,
            apiSecretCredential.Password);

        // Create REST client
        this._client = new RestClient(TrackingClient._apiUrl)
        {
            Authenticator = authenticator
        };

        // Without a UserAgent set here, RestSharp's default stays in place.
        if (WebFileClientBase.UserAgent is not null)
        {
            this._client.UserAgent = WebFileClientBase.UserAgent;
        }

        // Use Newtonsoft.Json for serialization
        this._client.UseNewtonsoftJson();
    }

    /// <summary>
    ///     Send tracking data
    /// </summary>
    /// <param name="data">Tracking data as Json data</param>
    /// <param name="cancellationToken">Optional cancellation token</param>
    /// <exception cref="ApiException">The request was rejected</exception>
    /// <exception cref="UnauthorizedException">User supplied credentials are not authorized</exception>
    /// <exception cref="OperationCanceledException">The request was aborted</exception>
    public async Task SendTrackingAsync(string data, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest();
        // The body is added as a string, so BodyHashAuthenticator hashes it through the client's
        // Encoding.
        request.AddParameter("body", data, ParameterType.RequestBody);

        var response = await this._client.ExecuteAsync(request, Method.POST, cancellationToken);

        if (!response.IsSuccessful)
        {
            HandleErrors(response);
        }
    }

    private class ErrorRes
    {
        public string? Error { get; set; }
        public string? Message { get; set; }
        public string? Description { get; set; }
        public int StatusCode { get; set; }
    }

    /// <summary>
    /// Checks run from transport state to HTTP status to body content; each branch throws, so every
    /// path ends in an exception.
    /// </summary>
    private void HandleErrors(IRestResponse response)
    {
        // Check for cancelations
        if (response.ResponseStatus == ResponseStatus.Aborted)
        {
            throw new OperationCanceledException();
        }

        // Handle unable to connect (DNS, no internet, timeout, etc.)
        if (response.ResponseStatus != ResponseStatus.Completed)
        {
            throw new WebException(response.ErrorMessage);
        }

        var responseStatus = response.StatusCode;

        // Unauthorized
        if (responseStatus == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedException(response.StatusDescription);
        }

        // No content
        if (response.Content is "")
        {
            throw new ApiException(response.StatusDescription);
        }

        // Parse the error response
        ErrorRes errorRes;
        try
        {
            errorRes = JsonConvert.DeserializeObject<ErrorRes>(response.Content);
        }
        catch (JsonException)
        {
            // no JSON
            throw new ApiException(response.StatusDescription);
        }

        // DeserializeObject gives null for a body such as "null", and Description is the only
        // field used, so its absence falls back to the status description.
        if (errorRes is null || errorRes.Description is null)
        {
            throw new ApiException(response.StatusDescription);
        }

        // We have a message
        throw new ApiException(errorRes.Description);
    }
}
