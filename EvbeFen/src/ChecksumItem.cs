/*
 * Category with StringTable-backed name, summary and lookup key that registers one profile entry,
 * plus a static lookup that turns an integer code into a fixed integer.
 */
using System.Text;

class ChecksumItem : EcuProvider
{
    public override string DisplayName
    {
        get {
            return StringTable.GetString(48356);
        }
    }

    public override string Summary
    {
        get {
            return StringTable.GetString(41741);
        }
    }

    public override string LookupKey
    {
        get {
            return StringTable.GetString(41788);
        }
    }

    public ChecksumItem()
    {
        AddEntry(new DrabetixKlineEcuProfile());
    }

    /// <summary>
    /// Subtracts a fixed constant from code and switches on the difference. Fourteen differences
    /// (0, 1, 2, 4, 6, 7, 8, 10, 11, 13, 15, 16, 18, 19) each return their own constant expression.
    /// Any other difference, including a negative one, returns the default constant. No state is
    /// read or written, so equal inputs always give equal results.
    /// </summary>
    internal static int ComputeSeedValue(int code)
    {
        switch (code - (unchecked(-(86756059 << 2 >> 1)) ^ -173511977))
        {
            case 7:
                return unchecked(~(~-539056548 - 237526005) + 301530605);

            case 1:
                return ~unchecked(65677043 + -65676993);

            case 4:
                return unchecked(-63166639 - -670910452) ^ 607743848;

            case 10:
                return (-296973605 ^ -296973461) >> 3 << 1 >> 1;

            case 6:
                return unchecked(-(-430472923) - 430472870);

            case 2:
                return unchecked(-~((65446243 ^ 605358542) - 670279833));

            case 8:
                return unchecked((-(-684292826) ^ 247978143) + -638493303);

            case 0:
                return unchecked(~((286306363 ^ 272609121) + 639853562) + 659719017);

            case 11:
                return unchecked(312691665 + 199396276 - 512087894);

            case 16:
                return ~(~-707791836 + -707792251 >> 3);

            case 13:
                return unchecked(-(-357609258 ^ -357609276));

            case 18:
                return ~264371761 ^ -264371745;

            case 19:
                return ~(~unchecked(-160872825 + -543369310) ^ 704242168);

            case 15:
                return 139234737 ^ -139234722;

            default:
                return unchecked((48151037 ^ 708392690) - 686264080);
        }
    }
}
