/// <summary>
/// Fixed values the result screens share: the text shown for an empty comment, and the comment cell's tag.
/// </summary>
internal static class Constants
{
    public const string NO_COMMENT = "No comment";
    public const string CELL_TEXT_LARGE = "Info";
}
