/*
 * Exposes cloud endpoints as async calls. Each method builds a RestSharp request whose path and
 * parameter names come from StringTable lookups, then passes it with the shared cloudClient to one
 * of the class's execution helpers. Only UploadFileAsync chains two network calls.
 */
using EvbeFen.WebApi.EvbeFenCloud;
using RestSharp;
using System.Threading;
using System.Threading.Tasks;

internal partial class ApiClient3
{
    /// <summary>
    /// Sends a GET with a single parameter and returns the JSON reply deserialized as ProductCode
    /// by ExecuteRequestAsync.
    /// </summary>
    public async Task<ProductCode> FetchResponseAsync(string value, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(StringTable.GetString(23821), DataFormat.Json);
        request.AddParameter(StringTable.GetString(23891), value);
        return await ExecuteRequestAsync<ProductCode>(cloudClient, request, Method.GET, cancellationToken);
    }

    public async Task PostVehicleInfoAsync(EvbeFen.WebApi.EvbeFenCloud.VehicleInfo vehicleInfo, string vehicleId, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(StringTable.GetString(24000), DataFormat.Json);
        // Fills a placeholder in the resource path with vehicleId, so the target vehicle is chosen
        // by URL rather than by body.
        request.AddUrlSegment(StringTable.GetString(23561), vehicleId);
        request.AddJsonBody(new VehicleDetails(vehicleInfo));
        // The ApiResponse result is awaited but not returned, so callers only observe completion.
        await ExecuteRequestAsync<ApiResponse>(cloudClient, request, Method.PUT, cancellationToken);
    }

    public async Task<byte[]> DownloadBytesAsync(string firstValue, string secondValue, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(StringTable.GetString(19018), DataFormat.Json);
        request.AddParameter(StringTable.GetString(19099), firstValue);
        request.AddParameter(StringTable.GetString(19095), secondValue);
        // No HTTP method is given here, so the verb depends on ExecuteBytesAsync or RestRequest's
        // default.
        return await ExecuteBytesAsync(cloudClient, request, cancellationToken);
    }

    public async Task UploadFileAsync(string name, string folder, byte[] data, CancellationToken cancellationToken = default)
    {
        // Must finish before the request is built, because its returned id becomes a request
        // parameter.
        var fileId = await UploadBinaryAsync(data);
        var request = new RestRequest(StringTable.GetString(17510), DataFormat.Json);
        request.AddParameter(StringTable.GetString(17416), name);
        request.AddParameter(StringTable.GetString(17808), folder);
        request.AddParameter(StringTable.GetString(17412), fileId);
        // Attaches the same bytes as a multipart file part with no explicit content type.
        request.AddFile(StringTable.GetString(17501), data, StringTable.GetString(17473), null);
        await ExecuteRequestAsync<ApiResponse>(cloudClient, request, Method.POST, cancellationToken);
    }

    public async Task ExportReportAsync(string firstValue, string secondValue, string resource, CancellationToken cancellationToken = default)
    {
        var request = new RestRequest(StringTable.GetString(19240), DataFormat.Json);
        request.AddParameter(StringTable.GetString(19438), firstValue);
        request.AddParameter(StringTable.GetString(19365), secondValue);
        // The resource argument goes to ExecuteVoidAsync separately from the request, and no
        // result is returned.
        await ExecuteVoidAsync(cloudClient, request, resource, cancellationToken);
    }
}
