/// <summary>
/// Single is zero and so the default value; Continuous is 1.
/// </summary>
internal enum PollMode : int
{
    Single = 0,
    Continuous = 1,
}
