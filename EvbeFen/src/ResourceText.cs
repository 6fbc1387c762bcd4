using System.Collections.Generic;

// The app's hidden string store (generation B). Its encoded store is not part of the code, so this
// decodes nothing: each id gives a placeholder that names it, the same id always the same text.
public static class ResourceText
{
    // The ids the code uses as the start of a server address give the server setting (ServerSetting) instead:
    // 866827 and 866819, the two prefixes CredentialCacheBuilder puts before each host; 24430, the address
    // CloudApiClient looks its credential up by, and 24391, its clients' base; 23982, LansavexDownloadClient's
    // BaseAddress; 23911, RemoteFileDownloader's BaseAddress.
    static readonly HashSet<int> ServerAddressIds = new HashSet<int> { 866827, 866819, 24430, 24391, 23982, 23911 };

    public static string GetString(int id) => ServerAddressIds.Contains(id) ? ServerSetting.Address : "ResourceText_" + id;

    // The same store, as some callers name it.
    public static string GetString2(int id) => GetString(id);
}
