/*
 * Wraps a remote account, vehicle and file service behind async methods. Each method builds a
 * RestSharp request from a private request class or from form fields, then sends it through
 * ExecuteRequest, which turns any unsuccessful response into a typed exception via CheckResponse.
 * Two clients share one base address: basicClient signs requests with HTTP basic credentials
 * looked up at construction, while tokenClient signs them with the token held in
 * tokenAuthenticator. Account and password calls return a token string that nothing here stores;
 * the AuthToken setter is how it reaches tokenClient. Uploads hash the file with SHA-256 before
 * sending, and downloads stream to disk and then check the written file's hash.
 */
using System;

internal class CloudApiClient
{
	/// <summary>
	/// The request classes are property bags handed to AddJsonBody, and the client's Newtonsoft
	/// serializer turns their public properties into JSON fields, so renaming a property changes
	/// what the server receives.
	/// </summary>
	private class CreateAccountReq
	{
		public string FullName { get; set; }

		public string Email { get; set; }

		public string Password { get; set; }
	}

	private class LoginReq
	{
		public string Email { get; set; }

		public string Password { get; set; }
	}

	private class DeleteAccountReq
	{
		public string Email { get; set; }

		public string Password { get; set; }
	}

	private class PasswordUpdateWithOldPasswordReq
	{
		public string Email { get; set; }

		public string Password { get; set; }

		public string NewPassword { get; set; }
	}

	private class PasswordUpdateWithResetCodeReq
	{
		public string Email { get; set; }

		public string ResetCode { get; set; }

		public string NewPassword { get; set; }
	}

	/// <summary>
	/// Get-only properties still serialize because Newtonsoft reads any public getter. Properties
	/// marked with NullValueHandling.Ignore are left out of the JSON when null, while Vin, Make,
	/// Model and Ecus are written as explicit nulls.
	/// </summary>
	private class VehicleDetailsReq
	{
		public int TunerId { get; }

		public string Vin { get; }

		public string Make { get; }

		public string Model { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? Year { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string FuelType { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Transmission { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string WheelDrive { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string Region { get; }

		[Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? EngineDisplacement { get; }

		public global::EcuInfo[] Ecus { get; }

		/// <summary>
		/// Copies every field of the vehicle info and adds the tuner id, so the body is one flat
		/// object rather than a nested one.
		/// </summary>
		public VehicleDetailsReq(int tunerId, EvbeFen.WebApi.EvbeFenCloud.VehicleInfo info)
		{
			TunerId = tunerId;
			Vin = info.Vin;
			Make = info.Make;
			Model = info.Model;
			Year = info.Year;
			FuelType = info.FuelType;
			Transmission = info.Transmission;
			WheelDrive = info.WheelDrive;
			Region = info.Region;
			EngineDisplacement = info.EngineDisplacement;
			Ecus = info.Ecus;
		}
	}

	/// <summary>
	/// Shape of an error body; CheckResponse reads only Error and Description from it.
	/// </summary>
	private class ErrorRes
	{
		public string Error { get; set; }

		public string Message { get; set; }

		public string Description { get; set; }

		public int StatusCode { get; set; }
	}

	/// <summary>
	/// Type argument for calls whose success body the caller throws away.
	/// </summary>
	private class EmptyRes
	{
	}

	private class TokenRes
	{
		public string BearerToken { get; set; }
	}

	private class VehicleDetailsRes
	{
		public int VehicleId { get; set; }
	}

	private static readonly string BaseUrl = ServerSetting.Address + "v1/cloud";

	/// <summary>
	/// Kept as a field so AuthToken can read and replace the token on the same authenticator
	/// instance that tokenClient was given.
	/// </summary>
	private readonly TokenAuthenticator tokenAuthenticator;

	private readonly RestSharp.RestClient basicClient;

	private readonly RestSharp.RestClient tokenClient;

	public string AuthToken
	{
		get
		{
			return tokenAuthenticator.Token;
		}
		set
		{
			tokenAuthenticator.Token = value;
		}
	}

	/// <summary>
	/// Assumes a credential is registered for the looked-up address; a null result would throw when
	/// UserName is read below.
	/// </summary>
	public CloudApiClient()
	{
		System.Net.NetworkCredential credential = WebFileClientBase.Credentials.GetCredential(new Uri(ResourceText.GetString(24430)), ResourceText.GetString(866964));
		RestSharp.Authenticators.HttpBasicAuthenticator basicAuthenticator = new RestSharp.Authenticators.HttpBasicAuthenticator(credential.UserName, credential.Password);
		basicClient = new RestSharp.RestClient(ResourceText.GetString(24391))
		{
			Authenticator = basicAuthenticator
		};
		tokenAuthenticator = new TokenAuthenticator();
		tokenClient = new RestSharp.RestClient(ResourceText.GetString(24391))
		{
			Authenticator = tokenAuthenticator
		};
		// When no user agent is configured, both clients keep RestSharp's default.
		if (WebFileClientBase.UserAgent != null)
		{
			basicClient.UserAgent = WebFileClientBase.UserAgent;
			tokenClient.UserAgent = WebFileClientBase.UserAgent;
		}
		// Switching both clients to the Newtonsoft serializer is what lets AddJsonBody honour the
		// JsonProperty attributes on VehicleDetailsReq.
		RestSharp.Serializers.NewtonsoftJson.RestClientExtensions.UseNewtonsoftJson(basicClient);
		RestSharp.Serializers.NewtonsoftJson.RestClientExtensions.UseNewtonsoftJson(tokenClient);
	}

	/// <summary>
	/// Sent with basic credentials, not a token; the returned bearer token is handed back to the
	/// caller only.
	/// </summary>
	public async System.Threading.Tasks.Task<string> CreateAccount(string fullName, string email, string password, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(24331), RestSharp.DataFormat.Json);
		request.AddJsonBody(new CreateAccountReq
		{
			FullName = fullName,
			Email = email,
			Password = password
		});
		TokenRes response = await ExecuteRequest<TokenRes>(basicClient, request, RestSharp.Method.POST, cancellationToken);
		return response.BearerToken;
	}

	public async System.Threading.Tasks.Task<string> Login(string email, string password, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(24323), RestSharp.DataFormat.Json);
		request.AddJsonBody(new LoginReq
		{
			Email = email,
			Password = password
		});
		TokenRes response = await ExecuteRequest<TokenRes>(basicClient, request, RestSharp.Method.POST, cancellationToken);
		return response.BearerToken;
	}

	/// <summary>
	/// Token-signed POST with no body; the response content is discarded once ExecuteRequest has
	/// confirmed success.
	/// </summary>
	public async System.Threading.Tasks.Task Logout(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23793), RestSharp.DataFormat.Json);
		await ExecuteRequest<EmptyRes>(tokenClient, request, RestSharp.Method.POST, cancellationToken);
	}

	/// <summary>
	/// Token-signed DELETE that still carries email and password in a JSON body.
	/// </summary>
	public async System.Threading.Tasks.Task DeleteAccount(string email, string password, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23782), RestSharp.DataFormat.Json);
		request.AddJsonBody(new DeleteAccountReq
		{
			Email = email,
			Password = password
		});
		await ExecuteRequest<EmptyRes>(tokenClient, request, RestSharp.Method.DELETE, cancellationToken);
	}

	/// <summary>
	/// The email goes in the query string, not the body, so the request carries no JSON payload.
	/// </summary>
	public async System.Threading.Tasks.Task RequestPasswordReset(string email, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23766), RestSharp.DataFormat.Json);
		request.AddQueryParameter(ResourceText.GetString(23736), email);
		await ExecuteRequest<EmptyRes>(basicClient, request, RestSharp.Method.POST, cancellationToken);
	}

	/// <summary>
	/// PUT signed with basic credentials; the reset code stands in for the old password, and the
	/// result is a fresh token.
	/// </summary>
	public async System.Threading.Tasks.Task<string> UpdatePasswordWithResetCode(string email, string resetCode, string newPassword, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23742), RestSharp.DataFormat.Json);
		request.AddJsonBody(new PasswordUpdateWithResetCodeReq
		{
			Email = email,
			ResetCode = resetCode,
			NewPassword = newPassword
		});
		TokenRes response = await ExecuteRequest<TokenRes>(basicClient, request, RestSharp.Method.PUT, cancellationToken);
		return response.BearerToken;
	}

	public async System.Threading.Tasks.Task<string> UpdatePasswordWithOldPassword(string email, string password, string newPassword, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23734), RestSharp.DataFormat.Json);
		request.AddJsonBody(new PasswordUpdateWithOldPasswordReq
		{
			Email = email,
			Password = password,
			NewPassword = newPassword
		});
		TokenRes response = await ExecuteRequest<TokenRes>(basicClient, request, RestSharp.Method.PUT, cancellationToken);
		return response.BearerToken;
	}

	/// <summary>
	/// Returns the deserialized array, or null if the success body is empty or JSON null.
	/// </summary>
	public async System.Threading.Tasks.Task<EvbeFen.WebApi.EvbeFenCloud.Tuner[]> GetTuners(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23726), RestSharp.DataFormat.Json);
		return await ExecuteRequest<EvbeFen.WebApi.EvbeFenCloud.Tuner[]>(basicClient, request, RestSharp.Method.GET, cancellationToken);
	}

	/// <summary>
	/// Returns the id the server assigns to the new vehicle, read from VehicleDetailsRes.
	/// </summary>
	public async System.Threading.Tasks.Task<int> AddVehicle(int tunerId, EvbeFen.WebApi.EvbeFenCloud.VehicleInfo vehicleInfo, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23707), RestSharp.DataFormat.Json);
		request.AddJsonBody(new VehicleDetailsReq(tunerId, vehicleInfo));
		VehicleDetailsRes response = await ExecuteRequest<VehicleDetailsRes>(tokenClient, request, RestSharp.Method.POST, cancellationToken);
		return response.VehicleId;
	}

	/// <summary>
	/// Hashing happens before the request is built, so a missing or unreadable file throws from
	/// FileStream before any network traffic. The parameters and the file go out together in one
	/// POST.
	/// </summary>
	public async System.Threading.Tasks.Task UploadFlashFile(int tunerId, string model, string description, string region, string filePath, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		string hash = await ComputeFileHash(filePath);
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23699), RestSharp.DataFormat.Json);
		request.AddParameter(ResourceText.GetString(23642), tunerId);
		request.AddParameter(ResourceText.GetString(23658), model);
		request.AddParameter(ResourceText.GetString(23666), region);
		request.AddParameter(ResourceText.GetString(23634), description);
		request.AddParameter(ResourceText.GetString(23662), hash);
		request.AddFile(ResourceText.GetString(23699), filePath, ResourceText.GetString(23691));
		await ExecuteRequest<EmptyRes>(tokenClient, request, RestSharp.Method.POST, cancellationToken);
	}

	public async System.Threading.Tasks.Task<EvbeFen.WebApi.EvbeFenCloud.FlashFile[]> GetFlashFiles(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23624), RestSharp.DataFormat.Json);
		return await ExecuteRequest<EvbeFen.WebApi.EvbeFenCloud.FlashFile[]>(tokenClient, request, RestSharp.Method.GET, cancellationToken);
	}

	/// <summary>
	/// The id fills a URL segment of the resource path. After the download, the file is hashed and
	/// compared with expectedHash using ordinary case-sensitive string equality. ComputeFileHash
	/// returns lowercase text, so an uppercase expected hash never matches. On a mismatch the
	/// downloaded file stays on disk and InvalidDataException is thrown.
	/// </summary>
	public async System.Threading.Tasks.Task DownloadFlashFile(int flashFileId, string expectedHash, string path, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(23609), RestSharp.DataFormat.Json);
		request.AddUrlSegment(ResourceText.GetString(23585), flashFileId);
		await DownloadToFile(tokenClient, request, path, cancellationToken).ConfigureAwait(false);
		string hash = await ComputeFileHash(path);
		if (hash != expectedHash)
		{
			throw new System.IO.InvalidDataException(ResourceText.GetString(23586));
		}
	}

	/// <summary>
	/// Same flow as UploadFlashFile, but AddFile gets no content type here.
	/// </summary>
	public async System.Threading.Tasks.Task UploadTuneFile(int tunerId, string name, string filePath, string description, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		string hash = await ComputeFileHash(filePath);
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(24042), RestSharp.DataFormat.Json);
		request.AddParameter(ResourceText.GetString(23558), tunerId);
		request.AddParameter(ResourceText.GetString(24026), name);
		request.AddParameter(ResourceText.GetString(23552), description);
		request.AddParameter(ResourceText.GetString(24062), hash);
		request.AddFile(ResourceText.GetString(24034), filePath);
		await ExecuteRequest<EmptyRes>(tokenClient, request, RestSharp.Method.POST, cancellationToken);
	}

	/// <summary>
	/// Same flow again, keyed by logId instead of a tuner id.
	/// </summary>
	public async System.Threading.Tasks.Task UploadLogFile(int logId, string name, string filePath, string description, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
	{
		string hash = await ComputeFileHash(filePath);
		RestSharp.RestRequest request = new RestSharp.RestRequest(ResourceText.GetString(24000), RestSharp.DataFormat.Json);
		request.AddParameter(ResourceText.GetString(24030), logId);
		request.AddParameter(ResourceText.GetString(24012), name);
		request.AddParameter(ResourceText.GetString(24022), description);
		request.AddParameter(ResourceText.GetString(23992), hash);
		request.AddFile(ResourceText.GetString(23988), filePath);
		await ExecuteRequest<EmptyRes>(tokenClient, request, RestSharp.Method.POST, cancellationToken);
	}

	/// <summary>
	/// CheckResponse throws on every path, so deserialization runs only for successful responses.
	/// For example, a 200 response with {"BearerToken":"abc"} yields a TokenRes whose BearerToken
	/// is "abc".
	/// </summary>
	private async System.Threading.Tasks.Task<T> ExecuteRequest<T>(RestSharp.IRestClient client, RestSharp.IRestRequest request, RestSharp.Method method, System.Threading.CancellationToken cancellationToken)
	{
		// ConfigureAwait(false) keeps the continuation off the caller's synchronization context.
		RestSharp.IRestResponse response = await client.ExecuteAsync(request, method, cancellationToken).ConfigureAwait(false);
		if (!response.IsSuccessful)
		{
			CheckResponse(response);
		}
		return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Content);
	}

	/// <summary>
	/// FileMode.Create truncates any existing file at path before the request is sent. The
	/// ResponseWriter copies the body straight into that file instead of buffering it in
	/// response.Content.
	/// </summary>
	private async System.Threading.Tasks.Task DownloadToFile(RestSharp.IRestClient client, RestSharp.IRestRequest request, string path, System.Threading.CancellationToken cancellationToken)
	{
		RestSharp.IRestResponse response = null;
		bool cancelled = false;
		using (System.IO.Stream destination = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
		{
			request.ResponseWriter = responseStream =>
			{
				using (responseStream)
				{
					responseStream.CopyTo(destination);
				}
			};
			// Cancellation is caught instead of propagating so the using block can close the file
			// before it is deleted. Deleting a file that is still open fails on Windows.
			try
			{
				response = await client.ExecuteAsync(request, RestSharp.Method.GET, cancellationToken).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				cancelled = true;
			}
		}
		// A fresh OperationCanceledException is thrown after cleanup, so the caller still sees
		// cancellation, just without the original stack.
		if (cancelled)
		{
			System.IO.File.Delete(path);
			throw new OperationCanceledException();
		}
		// For a failed request, the partial file is removed first, and then CheckResponse throws
		// the mapped exception.
		if (!response.IsSuccessful)
		{
			System.IO.File.Delete(path);
			CheckResponse(response);
		}
	}

	/// <summary>
	/// Maps a failed response to an exception, checking in order: transport abort, other transport
	/// failure, HTTP 401, empty body, unparsable body, then the parsed error. For example, a 400
	/// response with {"Error":"x","Description":"Bad"} becomes ApiException("Bad") unless Error
	/// equals the string from resource 24359, in which case it becomes StringRequest.
	/// </summary>
	private void CheckResponse(RestSharp.IRestResponse response)
	{
		// An aborted request is reported as cancellation, matching the catch in DownloadToFile.
		if (response.ResponseStatus == RestSharp.ResponseStatus.Aborted)
		{
			throw new OperationCanceledException();
		}
		// Covers statuses such as Error and TimedOut, where no HTTP response was completed;
		// RestSharp's error message is carried into the WebException.
		if (response.ResponseStatus != RestSharp.ResponseStatus.Completed)
		{
			throw new System.Net.WebException(response.ErrorMessage);
		}
		// A 401 is checked before the body is parsed, so any error body on an unauthorized
		// response is ignored.
		if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
		{
			throw new UnauthorizedException(response.StatusDescription);
		}
		if (response.Content == "")
		{
			throw new ApiException(response.StatusDescription);
		}
		ErrorRes errorResponse;
		// Malformed JSON falls back to the HTTP status description instead of surfacing a
		// serializer exception.
		try
		{
			errorResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorRes>(response.Content);
		}
		catch (Newtonsoft.Json.JsonException)
		{
			throw new ApiException(response.StatusDescription);
		}
		// Valid JSON without a Description, such as {}, also falls back to the status description.
		if (errorResponse == null || errorResponse.Description == null)
		{
			throw new ApiException(response.StatusDescription);
		}
		if (errorResponse.Error != null && errorResponse.Error == ResourceText.GetString(24359))
		{
			throw new StringRequest(errorResponse.Description);
		}
		throw new ApiException(errorResponse.Description);
	}

	/// <summary>
	/// Task.Run moves hashing of possibly large files onto the thread pool, so the awaiting caller
	/// is not blocked. The file is opened read-only, which allows the same path to be hashed after
	/// DownloadToFile has closed its writer.
	/// </summary>
	private async System.Threading.Tasks.Task<string> ComputeFileHash(string path)
	{
		return await System.Threading.Tasks.Task.Run(() =>
		{
			using (System.IO.Stream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				// BitConverter.ToString renders the 32-byte digest as uppercase hex pairs with
				// separators. The resource string's occurrences are then removed and the result is
				// lowercased, giving the form compared in DownloadFlashFile.
				return BitConverter.ToString(new System.Security.Cryptography.SHA256Managed().ComputeHash(stream)).Replace(ResourceText.GetString(23980), "").ToLower();
			}
		});
	}
}
