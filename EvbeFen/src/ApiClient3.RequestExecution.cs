/*
 * Sends RestSharp requests and turns the responses into a deserialized JSON object, a byte array
 * or a file on disk. Each executor runs the request, passes the response to HandleEmptyResponse,
 * and calls ValidateResponse only when it is not successful. The configuration post writes the
 * download to a file, then compares PostRequestAsync's result for that file with the expected
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

internal partial class ApiClient3
{
    /// <summary>
    /// Json.NET deserializes the raw response content into T, after the empty-response and failure
    /// checks have run.
    /// </summary>
    protected async Task<T?> ExecuteRequestAsync<T>(IRestClient client, IRestRequest request, Method method, CancellationToken ct)
    {
        var response = await client.ExecuteAsync(request, method, ct).ConfigureAwait(false);
        HandleEmptyResponse(request, response);
        if (!response.IsSuccessful)
        {
            ValidateResponse(response);
        }
        var res = JsonConvert.DeserializeObject<T>(response.Content);
        return res;
    }
    protected async Task<byte[]?> ExecuteAsyncBytes(IRestClient client, IRestRequest request, CancellationToken ct)
    {
        using var result = new MemoryStream();
        // The writer copies the body into the memory buffer, so the result comes from that buffer,
        // not from response.Content.
        request.ResponseWriter = (stream) =>
        {
            using (stream)
            {
                stream.CopyTo(result);
            }
        };
        var response = await client.ExecuteAsync(request, Method.GET, ct).ConfigureAwait(false);
        HandleEmptyResponse(request, response);
        if (!response.IsSuccessful)
        {
            ValidateResponse(response);
        }
        return result.ToArray();
    }
    protected async Task ExecuteVoidAsync(IRestClient client, IRestRequest request, string fileName, CancellationToken ct)
    {
        try
        {
            // FileMode.Create truncates any existing file. The using declaration is scoped to the
            // try block, so the stream is closed before the catch deletes the file.
            using var result = new FileStream(fileName,FileMode.Create, FileAccess.Write);
            request.ResponseWriter = (stream) =>
            {
                using (stream)
                {
                    stream.CopyTo(result);
                }
            };
            var response = await client.ExecuteAsync(request, Method.GET, ct).ConfigureAwait(false);
            HandleEmptyResponse(request, response);
            if (!response.IsSuccessful)
            {
                ValidateResponse(response);
            }
        }
        catch
        {
            // Any failure, including cancellation, removes the partial file before the exception
            // is rethrown.
            File.Delete(fileName);
            throw;
        }
    }
    protected async Task<T[]> GetInternalAsync<T>(string configurationEndpoint, CancellationToken ct)
    {
        // Appends a fixed table suffix to the endpoint and expects a JSON array back.
        var request = new RestRequest(configurationEndpoint + StringTable.GetString(23586), DataFormat.Json);
        var results = await ExecuteRequestAsync<T[]>(cloudClient, request, Method.GET, ct);
        return results;
    }

    protected async Task PostInternalAsync(string url, int id, string fileName, string value, CancellationToken ct)
    {
        var request = new RestRequest(url + StringTable.GetString(23708), DataFormat.Json);
        // id fills the configurationItem segment of the resource path.
        request.AddUrlSegment("configurationItem", id);
        await ExecuteVoidAsync(cloudClient, request, fileName, ct).ConfigureAwait(false);
        // The request itself went out as a GET through ExecuteVoidAsync. The acknowledgment must
        // equal value exactly, since string inequality here is ordinal.
        var checkValue = await PostRequestAsync(fileName);
        if (checkValue != value)
        {
            throw new InvalidDataException("Configuration acknowledgment through http post failed. IP unit did not return the expected new value ");
        }
    }

    // The name the other parts call for the same configuration post.
    protected Task RedeemProductCodeAsync(string url, int id, string fileName, string value, CancellationToken ct) => PostInternalAsync(url, id, fileName, value, ct);
}
