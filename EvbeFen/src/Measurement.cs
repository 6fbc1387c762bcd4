using System;

/// <summary>
/// One logged value: the scaled number, its spreadsheet text and its display text.
/// </summary>
public class Measurement : ICloneable
{
    public float Value { get; set; }
    public string CsvText { get; set; }
    public string Label { get; set; }

    public void CopyFrom(Measurement other)
    {
        Value = other.Value;
        CsvText = other.CsvText;
        Label = other.Label;
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
