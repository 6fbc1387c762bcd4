/// <summary>
/// Selects a path, looks keys up with a three-way LookupResult, and reports store state.
/// </summary>
internal interface IFileStore
{
    void Select(string path);
    LookupResult FindLookup(string key);
    bool IsConnected();
    bool IsLoaded();
    bool IsValid();
}
