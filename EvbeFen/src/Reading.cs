/// <summary>
/// One logged value as the LogSource readers fill it: Label holds the spreadsheet text and Unit the
/// display text; FormattedValue is the text written to a log row.
/// </summary>
public class Reading : Measurement
{
    public string Unit { get; set; }

    public string FormattedValue
    {
        get { return Label; }
    }

    public void CopyFrom(Reading other)
    {
        base.CopyFrom(other);
        Unit = other.Unit;
    }
}
