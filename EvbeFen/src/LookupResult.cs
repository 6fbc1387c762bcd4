/// <summary>
/// Gives IFileStore.FindLookup three outcomes; NotFound is zero and so the default value.
/// </summary>
internal enum LookupResult : int
{
    NotFound = 0,
    Found = 1,
    Ambiguous = 2,
}
