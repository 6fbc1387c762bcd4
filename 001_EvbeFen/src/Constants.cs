/// <summary>
/// Fixed values the result screens share: the extra that carries a file's path (the same one the
/// ROM dump screen reads), the text shown for an empty comment, and the comment cell's tag.
/// </summary>
internal static class Constants
{
    public const string RESULT_FILE = "filepath";
    public const string NO_COMMENT = "No comment";
    public const string CELL_TEXT_LARGE = "Info";
}
