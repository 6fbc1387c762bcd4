/*
 * Wraps single web API calls as async methods. Each one builds a RestSharp request whose path
 * comes from StringTable, adds a JSON body or form fields and a file, and sends it through
 * ExecuteRequestAsync using one of two clients, client or cloudClient. Most methods return one
 * field of the deserialized response. Two methods hand off to FetchListAsync or
 * RedeemProductCodeAsync instead, and the cancellation token passes through unchanged.
 */
using EvbeFen.WebApi.EvbeFenCloud;
using RestSharp;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Threading;


internal partial class ApiClient3
{
	public async Task<string> ChangePasswordAsync(string email, string password, string newPassword, CancellationToken cancellationToken)
	{
		RestRequest request = new RestRequest(StringTable.GetString(24304), DataFormat.Json);
		request.AddJsonBody(new ApiClient3.ChangePasswordRequest
		{
			Email = email,
			Password = password,
			NewPassword = newPassword
		});
		// Sent as PUT through client. Only BearerToken is kept from the response, so the caller
		// gets a token string.
		AuthTokenResponse authTokenResponse = await this.ExecuteRequestAsync<AuthTokenResponse>(this.client, request, Method.PUT, cancellationToken);
		return authTokenResponse.BearerToken;
	}
	public async Task<int> AddVehicleAsync(int vehicleId, VehicleInfo vehicle, CancellationToken cancellationToken)
	{
		RestRequest request = new RestRequest(StringTable.GetString(23935), DataFormat.Json);
		request.AddJsonBody(new ApiClient3.VehicleRecord(vehicleId, vehicle));
		// Sent as POST through cloudClient. The returned int is read from the response's VehicleId
		// and not from the vehicleId argument.
		ValueResponse valueResponse = await this.ExecuteRequestAsync<ValueResponse>(this.cloudClient, request, Method.POST, cancellationToken);
		return valueResponse.VehicleId;
	}
	public async Task<Tuner[]> GetTunersAsync(CancellationToken cancellationToken)
	{
		RestRequest request = new RestRequest(StringTable.GetString(23864), DataFormat.Json);
		return await this.ExecuteRequestAsync<Tuner[]>(this.client, request, Method.GET, cancellationToken);
	}
	public async Task<NamedRecord[]> GetNamedRecordsAsync(CancellationToken cancellationToken)
	{
		return await this.FetchListAsync<NamedRecord>(StringTable.GetString(17171), cancellationToken);
	}
	public async Task SubmitProductCodeAsync(int id, string name, string value, CancellationToken cancellationToken)
	{
		await this.RedeemProductCodeAsync(StringTable.GetString(17339), id, name, value, cancellationToken);
	}
	public async Task SubmitRecordAsync(int id, string name, string title, string label, string filePath, CancellationToken cancellationToken)
	{
		RestRequest request = new RestRequest(StringTable.GetString(23973), DataFormat.Json);
		// StringTable entry 23973 serves as both the request path and the file parameter name.
		request.AddFile(StringTable.GetString(23973), filePath, StringTable.GetString(24038));
		request.AddParameter(StringTable.GetString(23565), name);
		request.AddParameter(StringTable.GetString(23682), id);
		request.AddParameter(StringTable.GetString(23693), title);
		request.AddParameter(StringTable.GetString(23955), label);
		// The same file is also read as text and sent as a separate parameter beside the
		// attachment.
		string content = await this.ReadTextAsync(filePath);
		request.AddParameter(StringTable.GetString(23772), content);
		// The ApiResponse result is discarded, so the task completes once the call finishes.
		await this.ExecuteRequestAsync<ApiClient3.ApiResponse>(this.cloudClient, request, Method.POST, cancellationToken);
	}
}
