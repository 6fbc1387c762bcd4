/// <summary>
/// Holds a fixed minimum, maximum and step for an axis, and builds a label that shows the step with
/// an irradiance unit chosen from how wide the range is.
/// </summary>
internal struct AxisRange
{
    private readonly float minimum;
    private readonly float maximum;
    private readonly float step;

    public readonly float Minimum => minimum;

    public readonly float Maximum => maximum;

    public readonly float Step => step;

    public AxisRange(float minimum, float maximum, float step)
    {
        this.minimum = minimum;
        this.maximum = maximum;
        this.step = step;
    }

    public string Label
    {
        get
        {
            string result;
            float num = Maximum - Minimum;
            // Bounds are inclusive and the step is printed unscaled. For example, min 0 and max
            // 0.05 give a span of 0.05, which passes 0.01 but stays within 0.1, so the label uses
            // μW/cm². A zero or negative span gets nW.
            if (num <= 0.01f)
            {
                result = string.Format("{0} nW/cm²", Step);
            }
            else if (num <= 0.1f)
            {
                result = string.Format("{0} μW/cm²", Step);
            }
            else if (num <= 1f)
            {
                result = string.Format("{0} mW/cm²", Step);
            }
            else
            {
                result = string.Format("{0} W/cm²", Step);
            }
            return result;
        }
    }
}
