/// <summary>
/// Names three int categories, 1 to 3; default(Category) is 0, which names no member.
/// </summary>
internal enum Category : int
{
    Category1 = 1,
    Category2 = 2,
    Category3 = 3,
}
