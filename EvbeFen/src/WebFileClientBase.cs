using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

/// <summary>
/// Shared client base; each instance lazily builds one WebClient and reuses it for every request.
/// </summary>
abstract class WebFileClientBase
{
    // This should be set to the root server in the inheriting instance, e.g http://www.example.com/
    protected abstract string BaseAddress { get; }
    // The user agent string, if needed
    public static string UserAgent { get; set; } = null;
    // The current credential cache, if needed
    public static CredentialCache Credentials { get; set; } = new CredentialCache();
    // The tracking (collector) API whose credentials TrackingClient looks up in Credentials: the tracking host
    // (ResourceText 866877) on the prefix CredentialCacheBuilder registers it under
    public static string LansavexCollectorApiUrl { get; set; } = ResourceText.GetString(866819) + ResourceText.GetString(866877);

    private WebClient client;

    // Supplies a WebClient with appropriate headers for authentication, if applicable
    private WebClient Client
    {
        get
        {
            if (client == null)
                client = GetClient();

            return client;
        }
    }

    // Gets the XML version of the response
    protected async Task<T> DownloadXmlAsync<T>(string resource, CancellationToken cancellationToken)
    {
        // Cancelling the token aborts whatever request this shared client has in flight, not just
        // this call.
        cancellationToken.Register(Client.CancelAsync);

        Client.Headers.Set(HttpRequestHeader.Accept, "text/xml; charset=UTF-8");

        // The resource is appended to BaseAddress as is, so exactly one side should supply the
        // joining slash.
        string responseString = await Client.DownloadStringTaskAsync(string.Concat(BaseAddress, resource));


        var xmlSerializer = new XmlSerializer(typeof(T));

        using (var stringReader = new System.IO.StringReader(responseString))
        {
            return (T)xmlSerializer.Deserialize(stringReader);
        }
    }

    // Gets the binary version of the response as a byte array
    protected async Task<byte[]> DownloadDataAsync(string resource, CancellationToken cancellationToken, 
        DownloadProgressChangedEventHandler onDownloadProgressChanged = null)
    {
        cancellationToken.Register(Client.CancelAsync);

        Client.Headers.Set(HttpRequestHeader.Accept, "application/soh");

        string uri = string.Concat(BaseAddress, resource);

        // The handler is detached in finally so it never fires for later downloads on the same
        // client.
        if (onDownloadProgressChanged != null)
            Client.DownloadProgressChanged += onDownloadProgressChanged;

        try
        {
            return await Client.DownloadDataTaskAsync(uri);
        }
        finally
        {
            if (onDownloadProgressChanged != null)
                Client.DownloadProgressChanged -= onDownloadProgressChanged;
        }
    }

    // Checks whether the failed request returned the given HTTP status code
    protected static bool HasStatusCode(WebException exception, HttpStatusCode code)
    {
        if (exception.Response is HttpWebResponse response && response.StatusCode == code)
            return true;

        return false;
    }

    private WebClient GetClient()
    {
        var client = new WebClient();

        if (UserAgent != null)
            client.Headers.Add(HttpRequestHeader.UserAgent, UserAgent);

        if (Credentials != null)
        {
            // Only a credential stored for BaseAddress under the "Basic" scheme is used.
            var credential = Credentials.GetCredential(new Uri(BaseAddress), "Basic");
            if (credential != null)
            {
                // Had to be broken down into multiple statements, due to mono having trouble performing all these
                // operations in one statement.
                var BaseString = string.Format("{0}:{1}", credential.UserName, credential.Password);

                // ASCII encoding turns characters outside ASCII in the user name or password into
                // '?'.
                byte[] TextBytes = System.Text.Encoding.ASCII.GetBytes(BaseString);

                var TokenString = Convert.ToBase64String(TextBytes);

                var BasicString = string.Concat("Basic ", TokenString);

                // The header is set once at creation, so changes to Credentials later have no
                // effect on an existing client.
                client.Headers.Add(HttpRequestHeader.Authorization, BasicString);
            }
        }

        return client;
    }
}
