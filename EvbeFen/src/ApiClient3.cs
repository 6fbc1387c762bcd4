/*
 * Builds two RestSharp clients for one base URL. One signs requests with HTTP basic credentials
 * taken from a credential store, and the other sends a bearer token that the Token property reads
 * and writes.
 */
using RestSharp;
using System;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;

internal partial class ApiClient3
{
		/// <summary>
		/// Recomputed on each read, so the constructor calls it several times.
		/// </summary>
		private string BaseUrl => StringTable.GetString(23207) + DownloaderBase.DefaultAccept + StringTable.GetString(23284);
		/// <summary>
		/// Changes only tokenClient requests, because that client holds this authenticator.
		/// </summary>
		public string Token { get { return authenticator.Token; } set { authenticator.Token = value; } }

		private readonly BearerTokenAuthenticator authenticator;
		private readonly RestClient basicClient; 
		private readonly RestClient tokenClient;
		// The names the other parts use: client signs in with basic credentials, cloudClient and
		// RestClient carry the bearer token.
		private RestClient client => basicClient;
		private RestClient cloudClient => tokenClient;
		private RestClient RestClient => tokenClient;
	
		public ApiClient3()
		{	
			var credential = DownloaderBase.Credentials2.GetCredential(new Uri(BaseUrl + StringTable.GetString(23274)), ResourceText.GetString(866964));
			authenticator = new BearerTokenAuthenticator();
			var basicAuthenticator1 = new HttpBasicAuthenticator(credential.UserName, credential.Password);
			basicClient = new RestClient(BaseUrl) { Authenticator = basicAuthenticator1 };

			tokenClient = new RestClient(BaseUrl) { Authenticator = authenticator };

			// When no user agent is set, both clients keep RestSharp's default.
			if (DownloaderBase.UserAgent != null)
			{
				basicClient.UserAgent = DownloaderBase.UserAgent;
				tokenClient.UserAgent = DownloaderBase.UserAgent;
			}

			basicClient.UseNewtonsoftJson();
			tokenClient.UseNewtonsoftJson();
		}
    }
