// The app's hidden string store (generation A). Its encoded store is not part of the code, so this
// decodes nothing: each id gives a placeholder that names it, the same id always the same text.
public static class StringTable
{
    public static string GetString(int id) => "StringTable_" + id;
}
