/*
 * A numbered item with a label, format string and precision that renders floats as fixed-point
 * text with that many decimal places.
 */
using System.Globalization;

class FormattedNumberItem : NumberedItem
{
    private System.Globalization.NumberFormatInfo _formatInfo;

    private readonly string _label;

    private readonly string _format;

    private readonly int _precision;

    public string Label => _label;

    public string Format => _format;

    public int Precision => _precision;

    public FormattedNumberItem(uint mask, int number, string label, string format, int precision) : base(mask, number)
    {
        _label = label;
        _format = format;
        // NumberDecimalDigits drives the "F" specifier in FormatValue; a negative precision makes
        // this setter throw.
        _formatInfo = new System.Globalization.NumberFormatInfo
        {
            NumberDecimalDigits = precision
        };
        _precision = precision;
    }

    public string FormatValue(float value)
    {
        // With precision 2, 3.14159f becomes "3.14".
        return value.ToString("F", _formatInfo);
    }
}
