/*
 * Describes one chassis-category Abs module. Every member is a fixed override of EcuProfileBase3
 * that returns table strings, constant flags and a fixed identifier pair. The only state is two
 * readonly fields, which are built once per instance and handed out through properties.
 */
using EvbeFen;

internal class AbsEcuProfile2 : EcuProfileBase3
{
    public override string DisplayName
    {
        get
        {
            return StringTable.GetString(50418);
        }
    }

    public override string Description
    {
        get
        {
            return StringTable.GetString(51983);
        }
    }

    public override EcuType EcuType
    {
        get
        {
            return EcuType.Abs;
        }
    }

    public override string ModelCode
    {
        get
        {
            return StringTable.GetString(52077);
        }
    }

    public override bool IsDiagnosticOnly
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Builds a new range on each call and never reads context. The response identifier is 8 above
    /// the request one (1968 to 1976), the same spacing every profile here uses.
    /// </summary>
    public override AddressRange2 CreateMemoryRange(ReadContext context)
    {
        return new AddressRange2
        {
            UseExtendedRequestId = false,
            UseExtendedResponseId = false,
            RequestId = 1968U,
            ResponseId = 1976U
        };
    }

    /// <summary>
    /// Replaces the Auxiliary category inherited from EcuProfileBase3.
    /// </summary>
    public override ProfileCategory ChecksumMethod
    {
        get
        {
            return ProfileCategory.Chassis;
        }
    }

    public override StyleSettings AddressSettings
    {
        get
        {
            return this.addressSettings;
        }
    }

    public override string[] AliasNames
    {
        get
        {
            return this.aliasNames;
        }
    }

    /// <summary>
    /// Replaces the base class's settings object, adding Opacity 128 to the IsVisible flag the base
    /// also sets.
    /// </summary>
    private readonly StyleSettings addressSettings = new StyleSettings
    {
        Opacity = (byte)128U,
        IsVisible = true
    };

    /// <summary>
    /// Built once per instance; AliasNames returns this same array, so writing into it changes what
    /// later readers see.
    /// </summary>
    private readonly string[] aliasNames = new string[]
    {
        StringTable.GetString(51909)
    };
}
