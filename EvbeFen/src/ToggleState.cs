/// <summary>
/// Off is zero and so the default value; On is 1.
/// </summary>
internal enum ToggleState : int
{
    Off = 0,
    On = 1,
}
