using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RestSharp;
using Xunit;

public class CloudTests
{
    // The tracking client's requests carry X-HashKey: lower-case hex SHA-256 of the secret, then the body.
    [Fact]
    public void TrackingBodyIsSignedWithSecretThenBody()
    {
        var request = new RestRequest(Method.POST);
        request.AddParameter("application/json", "{\"a\":1}", ParameterType.RequestBody);
        new BodyHashAuthenticator("s3cret").Authenticate(new RestClient(), request);
        string expected = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes("s3cret{\"a\":1}"))).ToLower();
        Assert.Equal(expected, request.Parameters.Single(p => p.Name == "X-HashKey").Value);
        var bodiless = new RestRequest(Method.GET);
        new BodyHashAuthenticator("s3cret").Authenticate(new RestClient(), bodiless);
        Assert.DoesNotContain(bodiless.Parameters, p => p.Name == "X-HashKey");
    }
}
