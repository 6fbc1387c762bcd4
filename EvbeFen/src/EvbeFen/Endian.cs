namespace EvbeFen
{
    /// <summary>
    /// Byte order of multi-byte values in ECU data.
    /// </summary>
    public enum Endian : int
    {
        Big = 0,
        Little = 1,
    }
}
