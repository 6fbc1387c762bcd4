/// <summary>
/// The texts CommonHelper.GetLocalizedString gives by number.
/// </summary>
internal enum LanguageStrings
{
    Apply,
    Cancel,
    DoYouWishToDelete,
    Name,
    No,
    OK,
    Save,
    Yes,
}
