/// <summary>
/// NoError is zero and the default; Warning and Failure are both negative.
/// </summary>
internal enum ErrorCode : int
{
    NoError = 0,
    Warning = -1,
    Failure = -2,
}
