internal static class StringResources
{
    /// <summary>
    /// Looked up on every access rather than stored.
    /// </summary>
    public static string Text => StringTable.GetString(120720);

    // The communication test screen's resource strings, read by name.
    public static string Error => "Error";
    public static string CommunicationTestSuccessful => "The communication test was successful.";
    public static string CommunicationTestError => "The communication test failed.";
}
