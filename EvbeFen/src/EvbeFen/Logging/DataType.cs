namespace EvbeFen.Logging
{
    /// <summary>
    /// Raw type of a logged value as the ECU sends it; DataSize follows from it.
    /// </summary>
    public enum DataType
    {
        UInt8 = 0,
        UInt16 = 1,
        UInt32 = 2,
        Int8 = 3,
        Int16 = 4,
        Int32 = 5,
        Float = 6
    }
}
