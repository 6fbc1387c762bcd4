/// <summary>
/// Ranks Low 0 to Critical 3, so comparing values orders them by priority.
/// </summary>
internal enum Priority : int
{
    Low = 0,
    Normal = 1,
    High = 2,
    Critical = 3,
}
