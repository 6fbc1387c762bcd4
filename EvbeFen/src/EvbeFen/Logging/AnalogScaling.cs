namespace EvbeFen.Logging
{
    /// <summary>
    /// Value = raw * Multiplier + Offset, where raw is first replaced by 1 / raw when Invert is set.
    /// </summary>
    public class AnalogScaling
    {
        public string UnitName { get; set; }
        public float Offset { get; set; }
        public float Multiplier { get; set; } = 1;
        public bool Invert { get; set; }
        public int Decimals { get; set; }
    }
}
