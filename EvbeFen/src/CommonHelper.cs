/// <summary>
/// The app's texts by their LanguageStrings number.
/// </summary>
internal static class CommonHelper
{
    static readonly string[] texts = { "Apply", "Cancel", "Do you wish to delete this dashboard?", "Name", "No", "OK", "Save", "Yes" };

    public static string GetLocalizedString(int id) => texts[id];
}
