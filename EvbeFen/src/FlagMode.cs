/// <summary>
/// Backed by uint to match unsigned mode values.
/// </summary>
internal enum FlagMode : uint
{
    Clear = 0u,
    Set = 1u,
}
