/*
 * Wraps calls to a remote service: one fetches a list of EcuFileRecord entries, one forwards to
 * RedeemProductCodeAsync, and three upload a local file. Each upload first awaits PostRequestAsync
 * on the file path and sends its string result as a parameter next to the caller's values and the
 * file itself. It then posts through cloudClient with ExecuteRequestAsync and ignores the
 * ApiResponse.
 */
using System.Threading;
using System.Threading.Tasks;
using RestSharp;

internal partial class ApiClient3
{
    public async Task<EcuFileRecord[]> FetchItemsAsync(CancellationToken token)
    {
        // FetchListAsync does the request and deserialization; the endpoint comes from StringTable
        // and the token passes straight through.
        return await FetchListAsync<EcuFileRecord>(StringTable.GetString(17042), token);
    }

    public async Task DeleteRecordAsync(int version, string name, string value, CancellationToken token)
    {
        // Caller values go unchanged to RedeemProductCodeAsync with a fixed table string, and
        // nothing is returned.
        await RedeemProductCodeAsync(StringTable.GetString(16659), version, name, value, token);
    }

    public async Task SendMessageAsync(string filePath, int id, string description, string title, CancellationToken token)
    {
        // This runs before the request is built and gets no token, so cancelling cannot stop it.
        string result = await PostRequestAsync(filePath);

        var request = new RestRequest(StringTable.GetString(16821), DataFormat.Json);

        request.AddParameter(StringTable.GetString(16674), id);
        request.AddParameter(StringTable.GetString(16429), description);
        request.AddParameter(StringTable.GetString(16805), title);
        request.AddParameter(StringTable.GetString(16710), result);

        // A null content type leaves RestSharp to choose one for the file part.
        request.AddFile(StringTable.GetString(16813), filePath, null);

        await ExecuteRequestAsync<ApiResponse>(cloudClient, request, Method.POST, token);
    }

    public async Task ImportBatchAsync(string filePath, int index, string category, string label, CancellationToken token)
    {
        // Same steps as SendMessageAsync; only the endpoint and field names differ.
        string result = await PostRequestAsync(filePath);

        var request = new RestRequest(StringTable.GetString(16636), DataFormat.Json);

        request.AddParameter(StringTable.GetString(18227), index);
        request.AddParameter(StringTable.GetString(16613), category);
        request.AddParameter(StringTable.GetString(18071), label);
        request.AddParameter(StringTable.GetString(18065), result);

        request.AddFile(StringTable.GetString(18353), filePath, null);

        await ExecuteRequestAsync<ApiResponse>(cloudClient, request, Method.POST, token);
    }

    public async Task FindAccountAsync(string filePath, string kind, string code, CancellationToken token)
    {
        // Sends two caller fields plus this result, one field fewer than the other uploads.
        string result = await PostRequestAsync(filePath);

        var request = new RestRequest(StringTable.GetString(18164), DataFormat.Json);

        request.AddParameter(StringTable.GetString(17686), kind);
        request.AddParameter(StringTable.GetString(18155), code);
        request.AddParameter(StringTable.GetString(17704), result);

        request.AddFile(StringTable.GetString(17682), filePath, null);

        await ExecuteRequestAsync<ApiResponse>(cloudClient, request, Method.POST, token);
    }
}
