/// <summary>
/// A numbered item describing a float range with a label, minimum, maximum, unit and format string;
/// the constructor stores these unchecked, so MinValue may exceed MaxValue.
/// </summary>
class ScaledRangeItem : NumberedItem
{
    private readonly string _label;

    private readonly float _minValue;

    private readonly float _maxValue;

    private readonly string _unit;

    private readonly string _format;

    public string Label => _label;

    public float MinValue => _minValue;

    public float MaxValue => _maxValue;

    public string Unit => _unit;

    public string Format => _format;

    public ScaledRangeItem(uint mask, int number, string label, float minValue, float maxValue, string unit, string format) : base(mask, number)
    {
        _label = label;
        _minValue = minValue;
        _maxValue = maxValue;
        _unit = unit;
        _format = format;
    }
}
