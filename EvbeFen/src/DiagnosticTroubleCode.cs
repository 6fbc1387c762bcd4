/*
 * Models a diagnostic trouble code, built from a 16-bit raw code, from a system and number, from a
 * packed 24-bit value with a format selector, or from five-character text. Raw codes are split by
 * their top two bits into one of four systems and a 14-bit number. The packed form either adds a
 * low failure-type byte or keeps the whole value as a raw number. ToString maps the category's
 * integer value to a letter in Prefixes, and the text constructor reverses that lookup.
 */
using System;
using System.Globalization;

/// <summary>
/// Diagnostic trouble code
/// </summary>
internal struct DiagnosticTroubleCode
{
    /// <summary>
    /// The order matters because a letter's index is cast to and from DiagLevel, so it must match
    /// that enum's integer values.
    /// </summary>
    private static readonly char[] Prefixes = new[] { 'B', 'C', 'P', 'U' };
    /// <summary>
    /// When set, ToString ignores the category and failure type and prints only the number.
    /// </summary>
    private readonly bool isRawNumber;
    private readonly DiagLevel category;
    private readonly uint code;
    private readonly byte? failureType;
    private readonly byte? occurrenceCount;

    /// <summary>
    /// System the code belongs to
    /// </summary>
    public DiagLevel Category => category;

    /// <summary>
    /// Code number
    /// </summary>
    public uint Code => code;

    /// <summary>
    /// Failure type byte
    /// </summary>
    public byte? FailureType => failureType;

    /// <summary>
    /// Occurrence count
    /// </summary>
    public byte? OccurrenceCount => occurrenceCount;

    public DiagnosticTroubleCode(ushort rawCode, byte? occurrences = null)
    {
        SplitRawCode(rawCode, out DiagLevel a, out uint b);
        category = a;
        code = b;
        failureType = null;
        occurrenceCount = occurrences;
        isRawNumber = false;
    }

    public DiagnosticTroubleCode(DiagLevel system, ushort number, byte? occurrences = null)
    {
        category = system;
        code = number;
        failureType = null;
        occurrenceCount = occurrences;
        isRawNumber = false;
    }

    public DiagnosticTroubleCode(uint value, byte format, byte occurrences)
    {
        ParseValue(value, format, out DiagLevel a, out uint b, out byte? c, out bool d);
        category = a;
        code = b;
        failureType = c;
        occurrenceCount = occurrences;
        isRawNumber = d;
    }

    public DiagnosticTroubleCode(string text)
    {
        if (!TryParseText(text, out var a, out var b))
        {
            throw new ArgumentException(ResourceText.GetString(41193), ResourceText.GetString(41191));
        }

        category = a;
        code = b;
        failureType = null;
        occurrenceCount = null;
        isRawNumber = false;
    }

    private static void SplitRawCode(ushort rawCode, out DiagLevel system, out uint number)
    {
        // Each band spans 16384 values, so the top two bits pick the system; e.g. 0x4123 (16675)
        // falls in the second band, giving Basic with number 16675 - 16384 = 291.
        if (rawCode <= 16383)
        {
            system = DiagLevel.Extended;
            number = rawCode;
        }
        else if (rawCode <= 32767)
        {
            system = DiagLevel.Basic;
            number = (ushort)(rawCode - 16384);
        }
        else if (rawCode <= 49151)
        {
            system = DiagLevel.Off;
            number = (ushort)(rawCode - 32768);
        }
        else
        {
            system = DiagLevel.Full;
            number = (ushort)(rawCode - 49152);
        }
    }

    private static void ParseValue(uint value, byte format, out DiagLevel system, out uint number, out byte? failure,
        out bool rawNumber)
    {
        // Only the low 24 bits may be used; any bit set in the top byte throws before the format
        // is checked.
        uint a = value & 4278190080u;
        if (a != 0)
        {
            throw new ArgumentOutOfRangeException(ResourceText.GetString(41183));
        }

        switch (format)
        {
            case 0:
                // Bits 8–23 hold the raw code and bits 0–7 the failure type; e.g. 0x412301 gives
                // Basic, number 291, failure 1.
                SplitRawCode((ushort)(value >> 8), out system, out number);
                failure = (byte)(value & 255u);
                rawNumber = false;
                return;
            case 1:
                // Format 1 stores the full value unsplit and marks it raw; any format other than 0
                // or 1 falls through to the exception.
                system = DiagLevel.Invalid;
                number = value;
                failure = null;
                rawNumber = true;
                return;
        }

        throw new ArgumentException(ResourceText.GetString(41152), ResourceText.GetString(41120));
    }

    public override string ToString()
    {
        string text
        ;
        if (isRawNumber)
        {
            text = string.Format(ResourceText.GetString(41106), Code);
            return text;
        }

        // For non-raw codes, a category whose integer value is outside 0–3 makes this index throw.
        char c = Prefixes[(int)Category];
        text = string.Format(ResourceText.GetString(41099), c, Code);
        if (FailureType.HasValue)
        {
            text += string.Format(ResourceText.GetString(41093), FailureType.Value);
        }

        return text;
    }

    private static bool TryParseText(string text, out DiagLevel system, out uint number)
    {
        system = DiagLevel.Off;
        number = 0u;
        // Exactly one prefix letter and four hex digits are expected; e.g. "P0301" yields the
        // system at index 2 and number 0x301 = 769, while the letter match is case-sensitive.
        if (text.Length != 5)
        {
            return false;
        }

        int num = Array.IndexOf(Prefixes, text[0]);
        if (num == -1)
        {
            return false;
        }

        system = (DiagLevel)num;
        if (!uint.TryParse(text.Substring(1), NumberStyles.HexNumber, null, out number))
        {
            return false;
        }

        return true;
    }
}
