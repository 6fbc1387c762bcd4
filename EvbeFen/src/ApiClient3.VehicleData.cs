/*
 * Calls a REST service to download datalog files and to read and write vehicle data, and turns
 * failed responses into typed exceptions. Each public method builds a RestRequest from a path plus
 * the caller's identifier and awaits it through RestClient via a private executor. Any
 * unsuccessful response goes to ValidateResponse, whose every path ends in a throw. That method
 * checks transport status first, then HTTP 401, then parses the body as an ErrorResponse and maps
 * its Error field to an exception type.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using EvbeFen.WebApi.EvbeFenCloud;
using Newtonsoft.Json;
using RestSharp;

internal partial class ApiClient3
{
    public async Task<byte[]> DownloadFileAsync(String dataLogID, String secondValue, CancellationToken cancellationToken = default(CancellationToken)) {
        // The path is built by concatenation, so a dataLogID of "42" requests
        // "download/datalogs/details/42.calib"; the raw bytes come back unparsed.
        byte[] localVarResponse = await ExecuteBytesAsync(RestClient, new RestRequest("download/datalogs/details/" + dataLogID + ".calib", Method.GET), cancellationToken);
        return localVarResponse;
    }
    public async Task<ProductCode> FetchVehicleInfoAsync(String vin, CancellationToken cancellationToken = default(CancellationToken)) {
        // The VIN is appended to the path as given; UpdateVehicleInfoAsync posts to this same
        // path.
        ProductCode localVarResponse = await ExecuteRequestAsync<ProductCode>(RestClient, new RestRequest("vehicledata/" + vin, Method.GET), Method.GET, cancellationToken);
        return localVarResponse;
    }
    public async Task UpdateVehicleInfoAsync(String vin, VehicleInfo vehicleInfo, CancellationToken cancellationToken = default(CancellationToken)) {
        var request = new RestRequest("vehicledata/" + vin, Method.POST);
        // RestSharp serializes vehicleInfo to JSON as the request body; any response body is
        // discarded after the success check.
        request.AddJsonBody(vehicleInfo);
        await ExecuteIgnoringResponseAsync(RestClient, request, null, cancellationToken);
    }
    private async Task<T[]> FetchListAsync<T>(String url, CancellationToken cancellationToken) {
        var request = new RestRequest(url, Method.GET);
        var response = await RestClient.ExecuteTaskAsync(request, cancellationToken);
        // ValidateResponse always throws, so deserialization below only runs for successful
        // responses.
        if (!response.IsSuccessful)
            ValidateResponse(response);
        // The body must be a JSON array of T.
        return JsonConvert.DeserializeObject<T[]>(response.Content);
    }
    private async Task<byte[]> ExecuteBytesAsync(IRestClient client, IRestRequest request, CancellationToken cancellationToken) {
        var response = await client.ExecuteTaskAsync(request, cancellationToken);
        HandleEmptyResponse(request, response);
        if (!response.IsSuccessful)
            ValidateResponse(response);
        // RawBytes is returned as is, with no check on length or content type.
        return response.RawBytes;
    }
    private async Task ExecuteIgnoringResponseAsync(IRestClient client, IRestRequest request, String filePath, CancellationToken cancellationToken) {
        var response = await client.ExecuteTaskAsync(request, cancellationToken);
        if (!response.IsSuccessful)
            ValidateResponse(response);
    }
    private static void HandleEmptyResponse(IRestRequest request, IRestResponse response) {
    }
    private void ValidateResponse(IRestResponse response) {
        // Aborted is tested first so that cancellation surfaces as OperationCanceledException
        // instead of the WebException below.
        if (response.ResponseStatus == ResponseStatus.Aborted)
            throw new OperationCanceledException();
        if (response.ResponseStatus != ResponseStatus.Completed)
            throw new WebException(response.ErrorMessage);
        // A 401 is reported before the body is read, whatever the body holds.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new ApiServerException(response.StatusDescription);
        if (response.Content == "")
            throw new ApiException(response.StatusDescription);
        ErrorResponse eRetError;
        try {
            eRetError = JsonConvert.DeserializeObject<ErrorResponse>(response.Content);
        } catch (JsonException) {
            throw new ApiException(response.StatusDescription);
        }
        if (eRetError == null || eRetError.Description == null)
            throw new ApiException(response.StatusDescription);
        var serverError = eRetError.Error;
        // Codes are compared in order and the first match picks the exception. An unmatched code
        // ends in a generic ApiException carrying the server's description.
        if (serverError == StringTable.GetString(22837))
            throw new UnknownVinException(eRetError.Description);
        if (serverError == StringTable.GetString(22876))
            throw new ProductCodeChecksumFailedException(eRetError.Description);
        if (serverError == StringTable.GetString(22886))
            throw new ProductCodeNotFoundException(eRetError.Description);
        if (serverError == StringTable.GetString(22563))
            throw new ProductCodeAlreadyRedeemedException(eRetError.Description);
        if (serverError == StringTable.GetString(22655))
            throw new ProductCodeCancelledException(eRetError.Description);
        if (serverError == StringTable.GetString(22677))
            throw new DuplicateProductCodeException(eRetError.Description);
        if (serverError == StringTable.GetString(22711))
            throw new MissingUnlockedFlashFilesException(eRetError.Description);
        throw new ApiException(eRetError.Description);
    }
}
