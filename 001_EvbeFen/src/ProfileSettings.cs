/// <summary>
/// One input setting of a ROM image: a non-zero kind (the mode the inputs screen reads) makes it
/// an active input.
/// </summary>
internal class ProfileSettings
{
    public int Kind { get; set; }

    public int Mode => Kind;
}
