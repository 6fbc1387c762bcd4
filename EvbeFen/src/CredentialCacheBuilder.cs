/*
 * Builds a CredentialCache with six entries from five network credentials. The user names,
 * passwords, hosts, auth types and URI prefixes are all looked up from ResourceText. AddCredential
 * turns each host into one or two cache URIs, depending on the scope flags.
 */
using System;
using System.Net;

internal static class CredentialCacheBuilder
{
	public static CredentialCache BuildCredentialCache()
	{
		CredentialCache cache = new CredentialCache();

		NetworkCredential credential1 = new NetworkCredential(ResourceText.GetString(865654), ResourceText.GetString(865639));
		NetworkCredential credential2 = new NetworkCredential(ResourceText.GetString(865610), ResourceText.GetString(865589));
		NetworkCredential credential3 = new NetworkCredential(ResourceText.GetString(865560), ResourceText.GetString(867065));
		NetworkCredential credential4 = new NetworkCredential(ResourceText.GetString(867052), ResourceText.GetString(867017));
		NetworkCredential credential5 = new NetworkCredential("", ResourceText.GetString(867004));

		AddCredential(cache, ResourceText.GetString(866979), credential1, ResourceText.GetString(866964), CredentialScope.Secondary);
		AddCredential(cache, ResourceText.GetString(866954), credential2, ResourceText.GetString(866964), CredentialScope.Secondary);
		AddCredential(cache, ResourceText.GetString(866928), credential3, ResourceText.GetString(866964), CredentialScope.Secondary);
		AddCredential(cache, ResourceText.GetString(866898), credential4, ResourceText.GetString(866964), CredentialScope.Secondary);
		// This entry uses the same host as the next one. CredentialCache keys entries on URI and
		// auth type, so the next Add succeeds only if its auth type string differs; otherwise it
		// throws ArgumentException.
		AddCredential(cache, ResourceText.GetString(866877), credential4, ResourceText.GetString(866964), CredentialScope.Secondary);
		AddCredential(cache, ResourceText.GetString(866877), credential5, ResourceText.GetString(866841), CredentialScope.Secondary);

		return cache;
	}

	private static void AddCredential(CredentialCache cache, string host, NetworkCredential credential, string authType, CredentialScope scope)
	{
		// Scope is a bit flag. Combined (3) masks non-zero against both Primary (1) and Secondary
		// (2), which would add two URIs. Every call here passes Secondary, so only the second
		// prefix is used.
		if ((scope & CredentialScope.Primary) != 0)
		{
			cache.Add(new Uri(ResourceText.GetString(866827) + host), authType, credential);
		}

		if ((scope & CredentialScope.Secondary) != 0)
		{
			cache.Add(new Uri(ResourceText.GetString(866819) + host), authType, credential);
		}
	}

	private enum CredentialScope
	{
		Primary = 1,
		Secondary = 2,
		Combined = 3,
	}
}
