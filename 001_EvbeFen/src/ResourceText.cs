// The app's hidden string store (generation B). Its encoded store is not part of the code, so this
// decodes nothing: each id gives a placeholder that names it, the same id always the same text.
public static class ResourceText
{
    public static string GetString(int id) => "ResourceText_" + id;

    // The same store, as some callers name it.
    public static string GetString2(int id) => GetString(id);
}
