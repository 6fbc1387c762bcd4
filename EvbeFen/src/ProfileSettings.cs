/// <summary>
/// One input setting of a ROM image: a non-zero kind (the mode the inputs screen reads) makes it
/// an active input.
/// </summary>
internal class ProfileSettings
{
    public int Kind { get; set; }

    public ReadMode Mode => (ReadMode)Kind;

    // What the inputs screen shows for the setting: its text, a slider's range, a counter's step and
    // limits, a choice's options (one a line).
    public string Description { get; set; }
    public string Units { get; set; }
    public float Minimum { get; set; }
    public float Maximum { get; set; }
    public int Step { get; set; }
    public int CountMinimum { get; set; }
    public int CountMaximum { get; set; }
    public string Choices { get; set; }
}
