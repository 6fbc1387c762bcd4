internal static class StringTables
{
    public static string[] PrimaryNames;
    public static string[] SecondaryNames;
    public static string[] TertiaryNames;
    public static string[] QuaternaryNames;
    public static string[] QuinaryNames;

    /// <summary>
    /// Each array is filled once, on first use of the class, from the string table; indexes into
    /// these arrays depend on this order.
    /// </summary>
    static StringTables()
    {
        // The same final entry ends this list and two others below, so lookups by position must
        // not reorder it.
        PrimaryNames = new string[]
        {
            StringTable.GetString(129376), StringTable.GetString(129418), StringTable.GetString(129408),
            StringTable.GetString(130585), StringTable.GetString(130621), StringTable.GetString(130543),
            StringTable.GetString(130275), StringTable.GetString(123664), StringTable.GetString(123827),
            StringTable.GetString(123815), StringTable.GetString(123196), StringTable.GetString(123189),
            StringTable.GetString(122885)
        };

        SecondaryNames = new string[] { StringTable.GetString(124690), StringTable.GetString(124770) };

        TertiaryNames = new string[]
        {
            StringTable.GetString(123111), StringTable.GetString(123104), StringTable.GetString(124694),
            StringTable.GetString(122885)
        };

        QuaternaryNames = new string[] { StringTable.GetString(124888), StringTable.GetString(124874) };

        QuinaryNames = new string[]
        {
            StringTable.GetString(124918), StringTable.GetString(123965), StringTable.GetString(126950),
            StringTable.GetString(126583), StringTable.GetString(126571), StringTable.GetString(126629),
            StringTable.GetString(122885)
        };
    }
}
