using System;
using System.Threading.Tasks;

using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;

using Newtonsoft.Json;

using System.IO;

using System.Net;
using System.Security.Cryptography;
using System.Threading;

class ApiClient
	{
	private string BaseUrl
		{
		get
			{
			return StringTable.GetString(21559) + DownloaderBase.DefaultAccept + StringTable.GetString(21630);
			}
		}

	private readonly RestClient client;

	public ApiClient()
		{
		var credentials = DownloaderBase.Credentials2.GetCredential(new Uri(BaseUrl + StringTable.GetString(21668)), StringTable.GetString(21666));

		var authenticator = new HttpBasicAuthenticator(credentials.UserName, credentials.Password);

		client = new RestClient(BaseUrl) { Authenticator = authenticator };

		if (DownloaderBase.UserAgent != null)
			client.UserAgent = DownloaderBase.UserAgent;

		client.UseNewtonsoftJson();
		}

	public byte[] Send(string firstPart, string secondPart, byte[] content, CancellationToken cancellationToken = default)
		{
		try
			{
			return SendAsync(firstPart, secondPart, content, cancellationToken).Result;
			}
		catch (AggregateException ex)
			{
			throw ex.InnerException;
			}
		}

	public async Task<byte[]> SendAsync(string firstPart, string secondPart, byte[] content, CancellationToken cancellationToken = default(CancellationToken))
		{
		string contentHex = ByteUtilities.BytesToHex(content);
		string signature = CreateSignature(firstPart, secondPart, contentHex);

		int retry = 0;

		while (true)
			{
			var restRequest = new RestRequest(StringTable.GetString(23217));
			restRequest.AddParameter(StringTable.GetString(23258), firstPart);
			restRequest.AddParameter(StringTable.GetString(22817), signature);
			restRequest.AddParameter(StringTable.GetString(22921), contentHex);
			restRequest.AddParameter(StringTable.GetString(22916), secondPart);

			try
				{
				ApiClient.KeyResponse result = await ExecuteAsync<ApiClient.KeyResponse>(client, restRequest, Method.GET, cancellationToken);
				return ByteUtilities.HexToBytes(result.Key);
				}
			catch (ApiParseException)
				{
				}
			catch (ApiValidationException)
				{
				throw new ApiValidationException(StringTable.GetString(22912));
				}
			catch (ApiConfigurationException)
				{
				throw new ApiConfigurationException(StringTable.GetString(22981));
				}

			if (++retry >= 5)
				throw new ApiValidationException(StringTable.GetString(22533));

			await Task.Delay(10000);
			}
		}

	private async Task<T> ExecuteAsync<T>(IRestClient restClient, IRestRequest request, Method method, CancellationToken cancellationToken)
		{
		var result = await restClient.ExecuteAsync(request, method, cancellationToken).ConfigureAwait(false);

		if (!result.IsSuccessful)
			HandleErrorResponse(result);

		var json = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(result.Content);

		if (json == null)
			throw new ApiException(StringTable.GetString(22740));

		return json;
		}

	private void HandleErrorResponse(IRestResponse response)
		{
		if (response.ResponseStatus == ResponseStatus.Aborted)
			throw new OperationCanceledException();


		if (response.ResponseStatus != ResponseStatus.Completed)
			throw new WebException(response.ErrorMessage);


		if (response.Content == "")
			throw new ApiException(response.StatusDescription);

		ApiClient.ErrorResponse errorResponse;
		try
			{
			errorResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiClient.ErrorResponse>(response.Content);
			}
		catch (JsonException)
			{
			throw new ApiException(response.StatusDescription);
			}

		if (errorResponse == null || errorResponse.Error == null || errorResponse.Description == null)
			throw new ApiException(response.StatusDescription);

		var error = errorResponse.Error;

		if (error == StringTable.GetString(21703))
			throw new ApiParseException(errorResponse.Description);

		if (error == StringTable.GetString(23327))
			throw new ApiClientException(errorResponse.Description);

		if (error == StringTable.GetString(23540))
			throw new ApiValidationException(errorResponse.Description);

		if (error == StringTable.GetString(23061))
			throw new ApiConfigurationException(errorResponse.Description);

		if (error == StringTable.GetString(23097))
			throw new ApiServerException(errorResponse.Description);

		throw new ApiException(errorResponse.Description);
		}

	private string CreateSignature(params string[] parts)
		{
		string s = string.Join("", parts) + StringTable.GetString(23150);

		SHA1 sha = SHA1.Create();
		byte[] bytes = System.Text.Encoding.ASCII.GetBytes(s);
		byte[] signature = sha.ComputeHash(bytes);

		return ByteUtilities.BytesToHex(signature);
		}

	private class ErrorResponse
		{
		[JsonProperty("Error")]
		public string Error;

		[JsonProperty("Message")]
		public string Message;

		[JsonProperty("Description")]
		public string Description;

		[JsonProperty("StatusCode")]
		public int StatusCode;
		}

	private class KeyResponse
		{
		[JsonProperty("Key")]
		public string Key { get; set; } = "";
		}
	}
