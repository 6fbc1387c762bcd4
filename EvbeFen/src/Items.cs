/*
 * Defines an item hierarchy: FlaggedItem holds a flag word and its match test, OrdinalItem adds an
 * integer ordinal, and each concrete class adds read-only data such as labels, sizes, ranges,
 * key/value pairs, captions, tags, descriptions or number formatting. Every field is assigned only
 * in constructors, so an item's state is fixed once built. FormattedValue is the one class with
 * behavior beyond storage: it builds a NumberFormatInfo from its precision once and reuses it on
 * each Format call.
 */
using System;
using System.Globalization;

internal abstract class FlaggedItem
{
    private readonly uint flags;

    public uint Flags
    {
        get { return flags; }
    }

    protected FlaggedItem(uint flags)
    {
        this.flags = flags;
    }

    // An item without flags matches everything.
    public bool MatchesFlags(uint value)
    {
        if (Flags == 0u)
            return true;

        // Any shared bit is enough: Flags 0x5 with value 0x4 gives true, with value 0x2 gives
        // false.
        return (Flags & value) != 0u;
    }
}

/// <summary>
/// Ordinal is stored as given; nothing here checks its sign or uniqueness.
/// </summary>
internal abstract class OrdinalItem : FlaggedItem
{
    private readonly int ordinal;

    public int Ordinal
    {
        get { return ordinal; }
    }

    protected OrdinalItem(uint flags, int ordinal) : base(flags)
    {
        this.ordinal = ordinal;
    }
}

internal class LabeledItem : OrdinalItem
{
    private readonly string label;

    public string Label
    {
        get { return label; }
    }

    public LabeledItem(uint flags, int ordinal, string label) : base(flags, ordinal)
    {
        this.label = label;
    }
}

internal class MeasuredItem : OrdinalItem
{
    private readonly string name;
    private readonly float width;
    private readonly float height;
    private readonly string source;
    private readonly string alias;

    public string Name
    {
        get { return name; }
    }

    public float Width
    {
        get { return width; }
    }

    public float Height
    {
        get { return height; }
    }

    public string Source
    {
        get { return source; }
    }

    public string Alias
    {
        get { return alias; }
    }

    public MeasuredItem(uint flags, int ordinal, string name, float width, float height, string source, string alias) : base(flags, ordinal)
    {
        this.name = name;
        this.width = width;
        this.height = height;
        this.source = source;
        this.alias = alias;
    }
}

/// <summary>
/// Minimum, Maximum and DefaultValue are stored as given, so the class itself does not enforce that
/// the default lies inside the range.
/// </summary>
internal class RangedItem : OrdinalItem
{
    private readonly string label;
    private readonly int minimum;
    private readonly int maximum;
    private readonly int defaultValue;

    public string Label
    {
        get { return label; }
    }

    public int Minimum
    {
        get { return minimum; }
    }

    public int Maximum
    {
        get { return maximum; }
    }

    public int DefaultValue
    {
        get { return defaultValue; }
    }

    public RangedItem(uint flags, int ordinal, string label, int minimum, int maximum, int defaultValue) : base(flags, ordinal)
    {
        this.label = label;
        this.minimum = minimum;
        this.maximum = maximum;
        this.defaultValue = defaultValue;
    }
}

internal class KeyValueItem : OrdinalItem
{
    private readonly string key;
    private readonly string value;

    public string Key
    {
        get { return key; }
    }

    public string Value
    {
        get { return value; }
    }

    public KeyValueItem(uint flags, int ordinal, string key, string value) : base(flags, ordinal)
    {
        this.key = key;
        this.value = value;
    }
}

internal class CaptionItem : OrdinalItem
{
    private readonly string text;

    public string Text
    {
        get { return text; }
    }

    public CaptionItem(uint flags, int ordinal, string text) : base(flags, ordinal)
    {
        this.text = text;
    }
}

/// <summary>
/// Derives straight from FlaggedItem, so unlike the other concrete items it carries no Ordinal.
/// </summary>
internal class TaggedItem : FlaggedItem
{
    private readonly string tag;

    public string Tag
    {
        get { return tag; }
    }

    public TaggedItem(uint flags, string tag) : base(flags)
    {
        this.tag = tag;
    }
}

internal class FormattedValue : OrdinalItem
{
    /// <summary>
    /// Created with the parameterless constructor, so apart from NumberDecimalDigits it has
    /// culture-independent values, such as a period as decimal separator, whatever the current
    /// culture.
    /// </summary>
    private NumberFormatInfo numberFormat;
    private readonly string prefix;
    private readonly string suffix;
    private readonly int precision;

    public string Prefix
    {
        get { return prefix; }
    }

    public string Suffix
    {
        get { return suffix; }
    }

    public int Precision
    {
        get { return precision; }
    }

    public FormattedValue(uint flags, int ordinal, string prefix, string suffix, int precision) : base(flags, ordinal)
    {
        this.prefix = prefix;
        this.suffix = suffix;
        this.precision = precision;
        // NumberDecimalDigits accepts 0 to 99; any other precision makes this setter throw
        // ArgumentOutOfRangeException and the item is never built.
        numberFormat = new NumberFormatInfo { NumberDecimalDigits = precision };
    }

    /// <summary>
    /// The F specifier without a digit count takes NumberDecimalDigits: precision 2 turns 3.14159f
    /// into 3.14, precision 0 into 3. Prefix and Suffix are not added here.
    /// </summary>
    public string Format(float value)
    {
        return value.ToString("F", numberFormat);
    }
}

internal class DescribedItem : OrdinalItem
{
    private readonly string title;
    private readonly string description;

    public string Title
    {
        get { return title; }
    }

    public string Description
    {
        get { return description; }
    }

    public DescribedItem(uint flags, int ordinal, string title, string description) : base(flags, ordinal)
    {
        this.title = title;
        this.description = description;
    }
}
