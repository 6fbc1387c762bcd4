namespace EvbeFen.Logging
{
    /// <summary>
    /// One named state of a digital param: the raw value after the param's mask.
    /// </summary>
    public class DigitalState
    {
        public uint Value { get; set; }
        public string Name { get; set; }
    }
}
