/// <summary>
/// Unknown is zero, the default before a source is assigned.
/// </summary>
internal enum DataSource : int
{
    Unknown = 0,
    Live = 1,
    Logged = 2,
    Replayed = 3,
    // The status reader's name for the fourth state.
    Disabled = Replayed,
    // The fuel pump screen's name for the fourth state.
    Simulated = Replayed,
}
