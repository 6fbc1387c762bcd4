/*
 * Wraps account and session calls to a remote JSON API. Each method builds a RestRequest whose
 * path comes from StringTable, attaches data as a JSON body or a query parameter, and sends it
 * through the shared ExecuteRequestAsync helper with a fixed HTTP verb. logoutApi and
 * cloudRequestApi go through cloudClient, and the others go through client. The three methods that
 * return a string hand back BearerToken from the decoded AuthTokenResponse.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

internal partial class ApiClient3
{
    /// <summary>
    /// Sends the email and password in the body of a DELETE request through cloudClient, and hands
    /// no result back to the caller.
    /// </summary>
    public async System.Threading.Tasks.Task logoutApi(string email,
        string password, System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24271), RestSharp.DataFormat.Json);
        request.AddJsonBody(new AccountCredentials
        { Email = email, Password = password });
        var response =
            await ExecuteRequestAsync<ApiResponse>
            (cloudClient, request,
            RestSharp.Method.DELETE, cancellationToken);
    }

    public async System.Threading.Tasks.Task<string> refreshTokenApi(string fullName,
        string email, string password, System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24428), RestSharp.DataFormat.Json);
        // Full name, email and password travel together in one ItemBody JSON object, which is
        // POSTed through client.
        request.AddJsonBody(new ItemBody
        {
            FullName =
                fullName,
            Email = email,
            Password = password
        });
        var response = await ExecuteRequestAsync<AuthTokenResponse>(client,
            request,
            RestSharp.Method.POST, cancellationToken);
        return response.BearerToken;
    }

    public async System.Threading.Tasks.Task<string> refreshTokenusingPinApi(string email,
        string password, System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24113), RestSharp.DataFormat.Json);
        // Only email and password are sent here, in a LoginRequest body rather than an ItemBody.
        request.AddJsonBody(new LoginRequest
        { Email = email, Password = password });
        var response = await ExecuteRequestAsync<AuthTokenResponse>(client, request,
            RestSharp.Method.POST, cancellationToken);
        return response.BearerToken;
    }

    /// <summary>
    /// Whatever the name says, the body carries an email, a reset code and a new password, sent
    /// with PUT, and the bearer token from the reply is returned.
    /// </summary>
    public async System.Threading.Tasks.Task<string> upDateMobileNumber(string email,
        string resetCode, string newPassword, System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24234), RestSharp.DataFormat.Json);
        request.AddJsonBody(new ResetPasswordRequest
        {
            Email = email,
            ResetCode = resetCode,
            NewPassword = newPassword
        });
        var response = await ExecuteRequestAsync<AuthTokenResponse>(client,
            request, RestSharp.Method.PUT, cancellationToken);
        return response.BearerToken;
    }

    public async System.Threading.Tasks.Task acceptTsAndCs(string value,
        System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24099), RestSharp.DataFormat.Json);
        // The value goes in the query string under a key taken from StringTable, not in the JSON
        // body, even though the request is built with the JSON format.
        request.AddQueryParameter(StringTable
            .GetString(24168), value);
        var response =
            await ExecuteRequestAsync<ApiResponse>(client,
                request, RestSharp.Method.POST, cancellationToken);
    }

    /// <summary>
    /// Posts with no body or parameters, so the path from StringTable alone decides what is
    /// requested.
    /// </summary>
    public async System.Threading.Tasks.Task cloudRequestApi(System.Threading.CancellationToken cancellationToken)
    {
        var request = new RestSharp.RestRequest(StringTable
            .GetString(24208), RestSharp.DataFormat.Json);
        var response =
            await ExecuteRequestAsync<ApiResponse>(cloudClient,
                request, RestSharp.Method.POST, cancellationToken);
    }
}
