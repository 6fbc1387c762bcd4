internal static class ModelParser
{
    /// <summary>
    /// Exact, case-sensitive match against string-table names; the first match wins and anything
    /// else, including null, gives Default.
    /// </summary>
    public static ThemeKind ParseModel(string model)
    {
        if (model == StringTable.GetString(120607))
        {
            return ThemeKind.Variant1;
        }

        if (model == StringTable.GetString(120598))
        {
            return ThemeKind.Variant2;
        }

        if (model == StringTable.GetString(120583))
        {
            return ThemeKind.Variant3;
        }

        if (model == StringTable.GetString(120635))
        {
            return ThemeKind.Variant4;
        }

        if (model == StringTable.GetString(120624))
        {
            return ThemeKind.Variant5;
        }

        if (model == StringTable.GetString(120668))
        {
            return ThemeKind.Variant6;
        }

        return ThemeKind.Default;
    }
}
