internal static class StringResources
{
    /// <summary>
    /// Looked up on every access rather than stored.
    /// </summary>
    public static string Text => StringTable.GetString(120720);
}
