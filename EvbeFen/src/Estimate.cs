/// <summary>
/// Range is stored as given; min is never checked against max.
/// </summary>
internal struct Estimate
{
    private readonly float min;
    private readonly float max;
    private readonly float nominal;

    public readonly float Min => min;
    public readonly float Max => max;
    public readonly float Nominal => nominal;
    
    public Estimate(float minValue, float maxValue, float nominalValue)
    {
        min = minValue;
        max = maxValue;
        nominal = nominalValue;
    }

    public string Label
    {
        get
        {
            string text;
            // Width of the range decides the wording; the thresholds are checked in ascending
            // order, so the first one the width fits under wins. A width above the third threshold
            // takes the last format.
            float num = Max - Min;
            if (num <= ArrayDeserializer.GetFloat(0))
            {
                text = string.Format(StringTable.GetString(1129090), Nominal);
            }
            else if (num <= ArrayDeserializer.GetFloat(1))
            {
                text = string.Format(StringTable.GetString(1129147), Nominal);
            }
            else if (num <= ArrayDeserializer.GetFloat(2))
            {
                text = string.Format(StringTable.GetString(1129140), Nominal);
            }
            else
            {
                text = string.Format(StringTable.GetString(1129133), Nominal);
            }

            return text;
        }
    }
}
