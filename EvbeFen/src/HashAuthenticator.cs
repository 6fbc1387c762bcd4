/*
 * Signs outgoing RestSharp requests by SHA-256 hashing the request body followed by a fixed ASCII
 * secret, then putting the lowercase hex digest in an HTTP header; requests without a body
 * parameter are left unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using RestSharp;
using RestSharp.Authenticators;

internal class HashAuthenticator : IAuthenticator
{
	private readonly byte[] secretBytes;
	private readonly SHA256 sha256;
	public HashAuthenticator(string secret)
	{
		if (secret == null)
		{
			throw new ArgumentNullException(StringTable.GetString(22155));
		}
		if (string.IsNullOrWhiteSpace(secret))
		{
			throw new ArgumentException(StringTable.GetString(22201), StringTable.GetString(22155));
		}
		secretBytes = Encoding.ASCII.GetBytes(secret);
		sha256 = new SHA256Managed();
	}
	public void Authenticate(IRestClient client, IRestRequest request)
	{
		// Only the first body parameter found is hashed.
		Parameter parameter = request.Parameters.Find((Parameter p) => p.Type == ParameterType.RequestBody);
		if (parameter != null)
		{
			// Byte arrays are hashed as-is, strings are encoded with the client's encoding, and
			// any other body type throws.
			byte[] array = ((parameter.Value is byte[] array2) ? array2 : ((parameter.Value is string text) ? client.Encoding.GetBytes(text) : throw new NotSupportedException(StringTable.GetString(21793))));
			MemoryStream memoryStream = new MemoryStream();
			memoryStream.Write(array);
			memoryStream.Write(secretBytes);
			// Rewinding is required; otherwise ComputeHash would start at the stream's end and
			// hash nothing.
			memoryStream.Seek(0L, SeekOrigin.Begin);
			byte[] array3 = sha256.ComputeHash(memoryStream);
			string value = BitConverter.ToString(array3).Replace(StringTable.GetString(21943), "").ToLower();
			// AddOrUpdate replaces any earlier value, so authenticating the same request twice
			// leaves one header.
			request.AddOrUpdateParameter(StringTable.GetString(22009), value, ParameterType.HttpHeader);
		}
	}
}
