/*
 * Fetches resources over HTTP through one lazily built WebClient per downloader, and supplies
 * authenticators and exception types for RestSharp calls. Subclasses give a base URL:
 * DownloadAndDeserializeAsync turns an XML reply into an object of the requested type, and
 * DownloadBytesAsync returns raw bytes and can report progress. The static user agent and
 * credential settings are read only when an instance first builds its client, so they must be set
 * before that instance's first download. BearerTokenAuthenticator and CompositeAuthenticator add
 * headers to RestSharp requests.
 */
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

internal abstract class DownloaderBase
{
    private static string? userAgent;
    private static CredentialCache? credentials = new CredentialCache();
    private static string? defaultAccept = StringTable.GetString(21618);
    /// <summary>
    /// Shared by every call on this instance, so headers and event handlers set on it persist
    /// between downloads.
    /// </summary>
    private WebClient? client;

    protected abstract string BaseUrl { get; }

    public static string? UserAgent
    {
        get => userAgent;
        set => userAgent = value;
    }

    public static CredentialCache? Credentials2
    {
        get => credentials;
        set => credentials = value;
    }

    public static string? DefaultAccept
    {
        get => defaultAccept;
        set => defaultAccept = value;
    }

    /// <summary>
    /// Built on first use, so later changes to UserAgent or Credentials2 don't reach a client that
    /// already exists.
    /// </summary>
    private WebClient Client
    {
        get
        {
            if (client == null)
            {
                client = CreateClient();
            }

            return client;
        }
    }

    protected async Task<T> DownloadAndDeserializeAsync<T>(string relativePath, CancellationToken token)
    {
        // Set replaces the Accept value left on the shared client by an earlier call, where Add
        // would append to it.
        Client.Headers.Set(HttpRequestHeader.Accept, StringTable.GetString(21652));

        // The two parts are joined with no separator, so BaseUrl and relativePath must together
        // form the full address.
        string url = string.Concat(BaseUrl, relativePath);

        // When the token is cancelled, CancelAsync stops the download pending on this client.
        token.Register(Client.CancelAsync);

        string response = await Client.DownloadStringTaskAsync(url);

        // The reply must be XML whose root matches T, or Deserialize throws
        // InvalidOperationException.
        XmlSerializer serializer = new XmlSerializer(typeof(T));

        using (StringReader reader = new StringReader(response))
        {
            return (T)serializer.Deserialize(reader);
        }
    }

    protected async Task<byte[]> DownloadBytesAsync(string relativePath, CancellationToken token, DownloadProgressChangedEventHandler? progressHandler = null)
    {
        Client.Headers.Set(HttpRequestHeader.Accept, StringTable.GetString(21724));

        string url = string.Concat(BaseUrl, relativePath);

        if (progressHandler != null)
        {
            Client.DownloadProgressChanged += progressHandler;
        }

        try
        {
            token.Register(Client.CancelAsync);

            return await Client.DownloadDataTaskAsync(url);
        }
        finally
        {
            // Removed in finally so the handler doesn't fire for later downloads on the shared
            // client, even when this one fails or is cancelled.
            if (progressHandler != null)
            {
                Client.DownloadProgressChanged -= progressHandler;
            }
        }
    }

    protected static bool HasStatusCode(WebException exception, HttpStatusCode statusCode)
    {
        // Gives false when the failure carried no HTTP response, as with a connection error.
        HttpWebResponse? response = exception.Response as HttpWebResponse;

        return response != null && response.StatusCode == statusCode;
    }

    private WebClient CreateClient()
    {
        WebClient webClient = new WebClient();

        if (UserAgent != null)
        {
            webClient.Headers.Add(HttpRequestHeader.UserAgent, UserAgent);
        }

        if (Credentials2 != null)
        {
            // new Uri throws if BaseUrl isn't an absolute address, and a null credential leaves
            // the client without the extra header.
            NetworkCredential credential = Credentials2.GetCredential(new Uri(BaseUrl), StringTable.GetString(21835));

            if (credential != null)
            {
                // The user name and password are formatted together, taken as ASCII bytes and
                // Base64 encoded before going into the header value.
                string encoded = string.Format(StringTable.GetString(21873), credential.UserName, credential.Password);
                encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(encoded));

                webClient.Headers.Add(StringTable.GetString(21526), StringTable.GetString(21566) + encoded);
            }
        }

        return webClient;
    }

    protected DownloaderBase() { }
}

internal class BearerTokenAuthenticator : IAuthenticator
{
    private string? token;

    public string? Token
    {
        get => token;
        set => token = value;
    }

    public BearerTokenAuthenticator() { }

    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // Null, empty and whitespace-only tokens fail here, before any header is added.
        if (string.IsNullOrWhiteSpace(Token))
        {
            throw new InvalidOperationException(StringTable.GetString(23305));
        }

        // AddOrUpdate replaces a parameter of the same name, so authenticating the same request
        // twice doesn't duplicate the header.
        request.AddOrUpdateParameter(StringTable.GetString(23474), StringTable.GetString(23225) + Token, ParameterType.HttpHeader);
    }
}

internal class ApiClientException : ApiException
{
    public ApiClientException(string message) : base(message) { }
}

internal class ApiServerException : ApiException
{
    public ApiServerException(string message) : base(message) { }
}

internal class ApiParseException : ApiException
{
    public ApiParseException(string message) : base(message) { }
}

internal class ApiValidationException : ApiException
{
    public ApiValidationException(string message) : base(message) { }
}

internal class ApiConfigurationException : ApiException
{
    public ApiConfigurationException(string message) : base(message) { }
}

internal class CompositeAuthenticator : IAuthenticator
{
    private HttpBasicAuthenticator basicAuthenticator;
    private HashAuthenticator hashAuthenticator;

    public CompositeAuthenticator(string userName, string password, string newKeyToken)
    {
        basicAuthenticator = new HttpBasicAuthenticator(userName, password);

        hashAuthenticator = new HashAuthenticator(newKeyToken);
    }

    public void Authenticate(IRestClient client, IRestRequest request)
    {
        // Basic credentials are applied first, then the hash authenticator, both on the same
        // request.
        basicAuthenticator.Authenticate(client, request);
        hashAuthenticator.Authenticate(client, request);
    }
}
