namespace EvbeFen.Logging
{
    /// <summary>
    /// Where a log param's definition came from: the app's definition files or the ROM's own table.
    /// </summary>
    public enum ParamOrigin
    {
        Standard,
        RaceRom
    }
}
