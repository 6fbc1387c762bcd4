using System.Collections.Generic;

// The app's hidden string store (generation A). Its encoded store is not part of the code, so this
// decodes nothing: each id gives a placeholder that names it, the same id always the same text.
public static class StringTable
{
    // The ids the code uses as the start of a server address give the server setting (ServerSetting) instead,
    // each the first part of a client's BaseUrl: 23207 ApiClient3, 24408 EventQueueClient, 21559 ApiClient,
    // 17257 CloudClient, 16425 PageCache, 16687 RecordClient.
    static readonly HashSet<int> ServerAddressIds = new HashSet<int> { 23207, 24408, 21559, 17257, 16425, 16687 };

    public static string GetString(int id) => ServerAddressIds.Contains(id) ? ServerSetting.Address : "StringTable_" + id;
}
